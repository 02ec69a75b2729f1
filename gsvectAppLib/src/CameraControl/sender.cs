/*
 * Passes a text from one process to another on the same machine over loopback TCP, one connection
 * per message. sendMessage connects, writes the UTF-8 bytes and closes. The listener reads each
 * connection until the sender closes it and raises messaggioRicevuto with the whole text from its
 * background thread.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CameraControl
{
    /// <summary>Sends a text over TCP to a port of this machine.</summary>
    public class sender
    {
        public void sendMessage(string messaggio, int port)
        {
            using (TcpClient client = new TcpClient())
            {
                // Throws a SocketException when nothing is listening on that port.
                client.Connect(IPAddress.Loopback, port);
                byte[] b = Encoding.UTF8.GetBytes(messaggio);
                client.GetStream().Write(b, 0, b.Length);
            }
        }
    }

    /// <summary>Receives what sender sends: each connection is one text, read until it closes.</summary>
    public class ricevitore
    {
        public delegate void messaggioRicevutoHandler(object sender, string messaggio);
        public event messaggioRicevutoHandler messaggioRicevuto;
        TcpListener listener;

        public ricevitore(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            // Throws a SocketException when the port is already in use; the main window catches
            // it.
            listener.Start();
            Thread t = new Thread(ascolta);
            // A background thread does not keep the process alive; it waits in AcceptTcpClient
            // until chiudi stops the listener.
            t.IsBackground = true;
            t.Start();
        }

        void ascolta()
        {
            // Stopping the listener makes the blocked accept throw, and the catches below end the
            // loop quietly.
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        byte[] buffer = new byte[4096];
                        StringBuilder sb = new StringBuilder();
                        NetworkStream ns = client.GetStream();
                        int n;
                        while ((n = ns.Read(buffer, 0, buffer.Length)) > 0)
                            sb.Append(Encoding.UTF8.GetString(buffer, 0, n));
                        // Handlers run on the listener thread, so the next connection waits until
                        // they return.
                        messaggioRicevuto?.Invoke(this, sb.ToString());
                    }
                }
            }
            catch (SocketException) { }
            catch (System.ObjectDisposedException) { }
        }

        public void chiudi()
        {
            listener.Stop();
        }
    }
}
