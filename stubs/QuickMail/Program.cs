// Stand-in for the QuickMail SOAP mail service's host: QuickMailService over BasicHttpBinding at
// http://127.0.0.1:<port>/QuickMail.
// QuickMail.exe [--port 8090] [--folder DIR]
using System;
using System.IO;
using System.ServiceModel;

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
            int port = 8090;
            string folder = Path.Combine(Path.GetTempPath(), "QuickMail");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--folder") folder = args[i + 1];
                else
                {
                    Console.Error.WriteLine("Unknown option " + args[i]);
                    return 1;
                }
            }
            using (ServiceHost host = Open(new QuickMailService(folder), port))
            {
                Console.WriteLine("QuickMail at " + host.BaseAddresses[0] + ", mail in " + folder + ". Enter ends it.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
