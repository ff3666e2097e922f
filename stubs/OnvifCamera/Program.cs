// Stands in for an ONVIF camera: starts the loopback SOAP responder (Camera) from command-line arguments.
using System;
using System.Threading;

namespace OnvifCamera
{
    public static class Program
    {
        /// <summary>
        /// OnvifCamera [--port n] [--manufacturer m] [--model m] [--serial s] [--firmware f] [--hardware h] [--profiles n]
        /// Each profile is an H264 1280x720 stream with a PTZ configuration. Runs until Enter is pressed.
        /// </summary>
        public static int Main(string[] args)
        {
            Camera camera = new Camera();
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); break;
                    case "--manufacturer": camera.Manufacturer = value; break;
                    case "--model": camera.Model = value; break;
                    case "--serial": camera.SerialNumber = value; break;
                    case "--firmware": camera.FirmwareVersion = value; break;
                    case "--hardware": camera.HardwareId = value; break;
                    case "--profiles":
                        camera.Profiles.Clear();
                        for (int p = 1; p <= int.Parse(value); p++)
                            camera.Profiles.Add(new CameraProfile() { Token = "Profile_" + p });
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 1;
                }
            }
            camera.Start(port);
            Console.WriteLine("ONVIF camera stand-in at " + camera.DeviceServiceUri + ", press Enter to stop.");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            camera.Stop();
            return 0;
        }
    }
}
