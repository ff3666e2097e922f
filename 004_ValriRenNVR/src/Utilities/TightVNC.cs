using System.Windows;
using ValriRen.WPF.UI;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Starts the bundled TightVNC viewer against a remote machine's VNC port.
    /// </summary>
    public class TightVNC
    {
        /// <summary>
        /// Extracts the viewer and runs it with "host::port". Returns false when it did not start;
        /// the caller shows its own error over owner.
        /// </summary>
        public bool Start(Window owner, string host, int port)
        {
            return new VNCViewer().StartVNC(host, port);
        }
    }
}
