/*
 * Hosts an OpticalScanner instance as a WCF service over net.tcp, so other processes can call it.
 * The constructor creates a host from the service type, which openserverricezione replaces with a
 * host bound to the given instance. That host runs as a single instance with raised message and
 * graph limits and no security, and chiudi closes whichever host is current.
 */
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
           

            NetTcpBinding binding = new NetTcpBinding();
            // Every size quota gets the same large limit and both timeouts are one hour ten
            // minutes, so long transfers of image data are not cut off.
            binding.MaxBufferPoolSize = 1546108134;
            binding.MaxReceivedMessageSize = 1546108134;
            binding.MaxBufferSize = 1546108134;
            binding.ReaderQuotas.MaxStringContentLength = 1546108134;
            binding.ReaderQuotas.MaxDepth = 1546108134;
            binding.ReaderQuotas.MaxBytesPerRead = 1546108134;
            binding.ReaderQuotas.MaxNameTableCharCount = 1546108134;
            binding.ReaderQuotas.MaxArrayLength = 1546108134;
            binding.SendTimeout = new TimeSpan(1, 10, 0);
            binding.ReceiveTimeout = new TimeSpan(1, 10, 0);
            binding.Security.Mode = SecurityMode.None;
            // The service's clients are on this machine: it listens only on the address's own host, localhost
            // (Mono's WCF ignores this and listens on every address).
            binding.HostNameComparisonMode = HostNameComparisonMode.Exact;


            // A host built around an existing object needs InstanceContextMode.Single, which is
            // set on the first service behavior before Open; MaxItemsInObjectGraph is raised there
            // too.
            serverricezionedati = new ServiceHost(osca);
            ((ServiceBehaviorAttribute)serverricezionedati.Description.Behaviors[0]).MaxItemsInObjectGraph = Int32.MaxValue;
            ((ServiceBehaviorAttribute)serverricezionedati.Description.Behaviors[0]).InstanceContextMode = InstanceContextMode.Single;

            serverricezionedati.AddServiceEndpoint(typeof(IimagesScansionService), binding, serviceAddress);
            
            // An opening failure is shown in a message box and not rethrown, so the caller carries
            // on without a listener.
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
