// Stand-in for the camera device library (CameraControl.Devices, CameraControl.Devices.Classes):
// the cameras are devices that can't be had here. The cameras listed are named by STANDIN_CAMERAS
// (';'-separated, default "Nikon D850;Canon EOS 5D"); a photo is drawn when it is transferred
// (camera name, shot number, time, settings) and live view draws a small frame with the focus.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using CameraControl.Devices.Classes;

namespace CameraControl.Devices.Classes
{
    public delegate void PhotoCapturedEventHandler(object sender, PhotoCapturedEventArgs eventArgs);

    public class PhotoCapturedEventArgs : EventArgs
    {
        public CameraDevice CameraDevice { get; set; }
        public object Handle { get; set; }
    }

    public class LiveViewData
    {
        public Bitmap Image;
        public int ImageWidth, ImageHeight, FocusX, FocusY, FocusFrameXSize, FocusFrameYSize;
    }
}

namespace CameraControl.Devices
{
    public class CameraDeviceManager
    {
        public List<CameraDevice> ConnectedDevices = new List<CameraDevice>();

        // The cameras are the same devices for every manager of the process, as real ones are.
        static string nomiCollegate;
        static List<CameraDevice> collegate;

        public void ConnectToCamera()
        {
            if (ConnectedDevices.Count > 0) return;
            string nomi = Environment.GetEnvironmentVariable("STANDIN_CAMERAS") ?? "Nikon D850;Canon EOS 5D";
            if (nomi != nomiCollegate)
            {
                collegate = new List<CameraDevice>();
                foreach (string n in nomi.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    collegate.Add(new CameraDevice { DeviceName = n.Trim() });
                nomiCollegate = nomi;
            }
            ConnectedDevices.AddRange(collegate);
        }
    }

    public class CameraDevice
    {
        public string DeviceName { get; set; }
        public bool IsBusy { get; set; }
        public Size ImageSize { get; set; } = new Size(1500, 1000);
        public int FocusMode { get; set; }
        public int CompressionSetting { get; set; }
        public event PhotoCapturedEventHandler PhotoCaptured;
        int scatti;
        int fuoco = 500;
        bool liveView;

        /// <summary>PhotoCaptured comes 100 ms later, on another thread; Handle is the shot number.</summary>
        public void CapturePhoto()
        {
            int n = Interlocked.Increment(ref scatti);
            ThreadPool.QueueUserWorkItem(s =>
            {
                Thread.Sleep(100);
                PhotoCaptured?.Invoke(this, new PhotoCapturedEventArgs { CameraDevice = this, Handle = n });
            });
        }

        public void TransferFile(object o, string filename)
        {
            using (Bitmap b = new Bitmap(ImageSize.Width, ImageSize.Height))
            using (Graphics g = Graphics.FromImage(b))
            using (Font f = new Font(FontFamily.GenericSansSerif, Math.Max(ImageSize.Height / 30f, 6)))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.LightSteelBlue);
                g.DrawString(DeviceName + " scatto " + o + "\n" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") +
                    "\nmodo fuoco " + FocusMode + " compressione " + CompressionSetting, f, Brushes.Black, 5, 5);
                b.Save(ms, ImageFormat.Jpeg);
                File.WriteAllBytes(filename, ms.ToArray());
            }
        }

        public void StartLiveView() { liveView = true; }
        public void StopLiveView() { liveView = false; }

        /// <summary>Moves the focus by step, within 0..1000.</summary>
        public void Focus(int step) { fuoco = Math.Max(0, Math.Min(1000, fuoco + step)); }

        /// <summary>A 320 pixel wide frame, null out of live view: the focus frame in the middle and,
        /// in the bottom 10 rows, a red mark at x = focus * 319 / 1000.</summary>
        public LiveViewData GetLiveViewImage()
        {
            if (!liveView) return null;
            LiveViewData d = new LiveViewData { ImageWidth = ImageSize.Width, ImageHeight = ImageSize.Height,
                FocusX = ImageSize.Width / 2, FocusY = ImageSize.Height / 2, FocusFrameXSize = ImageSize.Width / 10, FocusFrameYSize = ImageSize.Height / 10 };
            int h = 320 * ImageSize.Height / ImageSize.Width;
            d.Image = new Bitmap(320, h);
            using (Graphics g = Graphics.FromImage(d.Image))
            {
                g.Clear(Color.DarkGray);
                g.DrawRectangle(Pens.White, 144, h * 9 / 20, 32, h / 10);
                g.FillRectangle(Brushes.Red, fuoco * 319 / 1000, h - 10, 1, 10);
            }
            return d;
        }
    }
}
