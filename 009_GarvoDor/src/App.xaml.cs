/*
 * Application startup calls DetectDotNet._DetectDotNet(4.5) and requests shutdown if it returns
 * false, then turns logging off before the base startup runs.
 */
using System.Windows;
using ValriRen.NVR.Logging;

namespace GarvoDor
{
    public partial class App : Application
    {
        #region Overrides
        protected override void OnStartup(StartupEventArgs e)
        {
            if (!DetectDotNet._DetectDotNet(4.5))
            {
                Current.Shutdown();
            }

            Log.EnableLog(false);
            base.OnStartup(e);
        }
        #endregion Overrides
    }
}
