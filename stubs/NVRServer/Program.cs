// Stand-in for the NVR recording server program: starts NVRServerHost with the settings of NVRServer.exe.config
// (appSettings), each of which the command line overrides as "/name value", and serves until Enter is pressed (without
// a console input, until the process is ended).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using ValriRen.Utilities;

namespace NVRServer
{
    public static class Program
    {
        public static int Main()
        {
            ThreadPool.SetMinThreads(32, 32);
            Commandline commandline = new Commandline();
            Dictionary<string, string> settings = new Dictionary<string, string>();
            foreach (string name in NVRServerHost.DEFAULTS.Keys)
                settings[name] = commandline.GetArgument(name, ConfigurationManager.AppSettings[name] ?? NVRServerHost.DEFAULTS[name]);
            NVRServerHost host = new NVRServerHost();
            if (!host.Start(settings))
            {
                Console.Error.WriteLine("The NVR server did not start: " + host.ErrorMessage);
                return 1;
            }
            Console.WriteLine("NVR server " + host.SerialNumber + " serves " + settings["binding"] + " on port " + settings["port"] + ". Enter ends it.");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Stop();
            return 0;
        }
    }
}
