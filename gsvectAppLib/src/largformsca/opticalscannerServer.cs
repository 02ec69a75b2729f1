using System;

using IDocumentLibraryService;
using System.ServiceModel;
using System.Windows.Forms;

namespace largformsca
{
    public class opticalscannerServer
    {

        ServiceHost serverricezionedati = null;

        public opticalscannerServer()
        {
          
            serverricezionedati = new ServiceHost(typeof(OpticalScanner));

        }

        public void chiudi()
        {
            serverricezionedati.Close();
        }

        public  void openserverricezione(string serviceAddress, OpticalScanner osca)
        {
           

            NetTcpBinding clientmessageHandlerNetTcpBindingclient = new NetTcpBinding();
            clientmessageHandlerNetTcpBindingclient.MaxBufferPoolSize = 1546108134;
            clientmessageHandlerNetTcpBindingclient.MaxReceivedMessageSize = 1546108134;
            clientmessageHandlerNetTcpBindingclient.MaxBufferSize = 1546108134;
            clientmessageHandlerNetTcpBindingclient.ReaderQuotas.MaxStringContentLength = 1546108134;
            clientmessageHandlerNetTcpBindingclient.ReaderQuotas.MaxDepth = 1546108134;
            clientmessageHandlerNetTcpBindingclient.ReaderQuotas.MaxBytesPerRead = 1546108134;
            clientmessageHandlerNetTcpBindingclient.ReaderQuotas.MaxNameTableCharCount = 1546108134;
            clientmessageHandlerNetTcpBindingclient.ReaderQuotas.MaxArrayLength = 1546108134;
            clientmessageHandlerNetTcpBindingclient.SendTimeout = new TimeSpan(1, 10, 0);
            clientmessageHandlerNetTcpBindingclient.ReceiveTimeout = new TimeSpan(1, 10, 0);
            clientmessageHandlerNetTcpBindingclient.Security.Mode = SecurityMode.None;
            // The service's clients are on this machine: it listens only on the address's own host, localhost
            // (Mono's WCF ignores this and listens on every address).
            clientmessageHandlerNetTcpBindingclient.HostNameComparisonMode = HostNameComparisonMode.Exact;


            serverricezionedati = new ServiceHost(osca);
            ((ServiceBehaviorAttribute)serverricezionedati.Description.Behaviors[0]).MaxItemsInObjectGraph = Int32.MaxValue;
            ((ServiceBehaviorAttribute)serverricezionedati.Description.Behaviors[0]).InstanceContextMode = InstanceContextMode.Single;

            serverricezionedati.AddServiceEndpoint(typeof(IimagesScansionService), clientmessageHandlerNetTcpBindingclient, serviceAddress);
            
            try {
                serverricezionedati.Open();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

      
    }
}
