/*
 * At startup, points the NVR library's application-wide storage root at a "Site Manager" folder
 * inside the current user's roaming application data folder.
 */
using System;
using System.Windows;
using ValriRen.Server.Divis;
using System.Windows.Threading;
using System.IO;
using ValriRen.NVR;

namespace SiteManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            ValriRen.NVR.Constants.ApplicationWideStorageFolderRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Site Manager");
        }
    }
}
