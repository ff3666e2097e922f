namespace ValriRen.NVR.UI.ClientServerCommon
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Custom class to change the look of a WPF ListView row based on whether the device has a web server.
    /// It overrides the WPF DataTemplateSelector class.
    /// This allows custom formatting of ListView Rows based on certain state
    /// </summary>
    public class WebServerTemplateSelector : DataTemplateSelector
    {
        public DataTemplate WebServerTemplate { get; set; }
        public DataTemplate NoWebServerTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items of any other type, including null, become null here and go to the base
            // selection.
            var di = item as WindowFindDevice.DeviceDisplay;

            #region ByDeviceKind
            if (di != null)
            {
                // If the matching template property is unset, this returns null.
                if(di.HasWebserver)
                    return this.WebServerTemplate;
                return this.NoWebServerTemplate;
            }
            #endregion
            // The base selector returns null, so WPF shows the item in its default way.
            return base.SelectTemplate(item, container);
        }
    }
}
