// Stand-in for the VNC viewer (vncviewer.exe) that VNCViewer unpacks from the library's resources and
// starts with "host::port": it writes its arguments to vncviewer-args.txt beside itself and exits.
using System;
using System.IO;
using System.Reflection;

namespace VncViewer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            File.WriteAllText(Path.Combine(folder, "vncviewer-args.txt"), string.Join(" ", args));
            return 0;
        }
    }
}
