/*
 * Exposes named integer options of an image source, with their ranges and defaults, and a separate
 * bool ApplySettings step.
 */
using System.Collections.Generic;

namespace ValriRen.NVR.UI.ImageSourceSettings
{
    public interface IImageSourceSettingsUIHelper
    {
        List<string> GetOptions();
        List<int> GetRange( string option);
        int GetSetting( string option );
        void SetSetting( string option, int setting );
        bool ApplySettings();
        int GetDefault(string option);
    }
}
