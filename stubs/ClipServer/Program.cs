// Stand-in for the DVR's video clip server program: hosts ClipStatusService at
// <port>/WCFCLIPSERVER on 127.0.0.1, over REST (WebHttpBinding, what WCFClientHelper uses by default) or
// NetTcp (WCFServiceType.CLIP).
// ClipServer.exe [--port 3010] [--binding rest|nettcp] [--files DIR] [--vnc 5900] [--version 3.0] [--serial S]
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;

using ValriRen.Utilities;
using VideoClipBuilder.Common;

namespace ClipServer
{
    public static class Program
    {
        public const string SERVICE_NAME = "WCFCLIPSERVER";

        /// <summary>
        /// Opens a host of the service on 127.0.0.1 at the port, over REST or NetTcp.
        /// </summary>
        public static ServiceHost Open(ClipStatusService service, int port, bool rest)
        {
            ServiceHost host;
            if (rest)
            {
                host = new WebServiceHost(service, new Uri("http://127.0.0.1:" + port + "/" + SERVICE_NAME));
                host.AddServiceEndpoint(typeof(IClipStatus), new WebHttpBinding(), string.Empty);
            }
            else
            {
                host = new ServiceHost(service, new Uri("net.tcp://127.0.0.1:" + port + "/" + SERVICE_NAME));
                host.AddServiceEndpoint(typeof(IClipStatus), new NetTcpBinding(SecurityMode.None), string.Empty);
            }
            host.Open();
            return host;
        }

        public static int Main(string[] args)
        {
            Commandline options = new Commandline { Identifier = "-" };
            options.ReParse();
            string files = options.GetArgument("-files", Path.Combine(Path.GetTempPath(), "ClipServerFiles"));
            string[] version = options.GetArgument("-version", "3.0").Split('.');
            ClipStatusService service = new ClipStatusService(files, options.GetArgument("-vnc", 5900),
                int.Parse(version[0]), version.Length > 1 ? int.Parse(version[1]) : 0, options.GetArgument("-serial", string.Empty));
            using (ServiceHost host = Open(service, options.GetArgument("-port", 3010), options.GetArgument("-binding", "rest") != "nettcp"))
            {
                Console.WriteLine("Clip server at " + host.BaseAddresses[0] + ", files in " + files + ". Enter ends it.");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
