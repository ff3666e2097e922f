/*
 * Static helpers for WPF views: one checks the Ctrl+A chord, and the others build a text key that
 * identifies a site's connection.
 */
using System;

namespace ValriRen.WPF.UI
{
    public class General
    {
        /// <summary>
        /// Reads the live keyboard state, so it is true only while either Ctrl key and A are held
        /// at the moment of the call.
        /// </summary>
        public static bool IsCtrlAPressed()
        {
            return (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)) && 
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A);
        }

        public static string GetSiteSignature(ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters connection)
        {
            string ret = string.Empty;

            if (!string.IsNullOrEmpty(connection.SerialNumber))
            {
                ret = connection.SerialNumber;
            }
            else
            {
                if (!string.IsNullOrEmpty(connection.SiteName))
                {
                    ret = connection.SiteName;
                }
                else
                {
                    ret = connection.IPAddress + ":" + connection.GeneralPort.ToString();
                }
            }

            return ret;
        }
        public static string GetSiteSignature(ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters connection, string append)
        {
            return GetSiteSignature(connection) + "_" + append;
        }
        /// <summary>
        /// The suffix comes from the enum value's ToString, normally the member name.
        /// </summary>
        public static string GetSiteSignature(ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters connection, System.Enum append)
        {
            return GetSiteSignature(connection) + "_" + append.ToString();
        }
    }
}
