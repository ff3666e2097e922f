// Stand-in for the QuickMail SOAP mail service's host: QuickMailService over BasicHttpBinding at
// http://127.0.0.1:<port>/QuickMail.
// QuickMail.exe [--port 8090] [--folder DIR]
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;

using ValriRen.Utilities;
using ValriRen.WPF.UI.SGQuickMail;

namespace QuickMail
{
    public static class Program
    {
        /// <summary>
        /// Opens a host of the service on 127.0.0.1 at the port.
        /// </summary>
        public static ServiceHost Open(QuickMailService service, int port)
        {
            ServiceHost host = new ServiceHost(service, new Uri("http://127.0.0.1:" + port + "/QuickMail"));
            host.AddServiceEndpoint(typeof(QuickMailSoap), new BasicHttpBinding(), string.Empty);
            host.Open();
            return host;
        }

        public static int Main(string[] args)
        {
            Commandline options = new Commandline { Identifier = "-" };
            options.ReParse();
            string folder = options.GetArgument("-folder", Path.Combine(Path.GetTempPath(), "QuickMail"));
            using (ServiceHost host = Open(new QuickMailService(folder), options.GetArgument("-port", 8090)))
            {
                Console.WriteLine("QuickMail at " + host.BaseAddresses[0] + ", mail in " + folder + ". Enter ends it.");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
