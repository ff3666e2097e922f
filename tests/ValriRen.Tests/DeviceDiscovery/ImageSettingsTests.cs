using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.ONVIF;
using WebServices;
using Xunit;

namespace ValriRen.Tests.DeviceDiscovery
{
    public class ImageSettingsTests
    {
        [Fact]
        public void CameraSettingsReachTheManagerAndOnlyTheChosenOnesGoBack()
        {
            Imaging.ONVIFImageSettings converter = new Imaging.ONVIFImageSettings();
            Dictionary<string, List<int>> options = converter.ConvertOptionsTo(new ImagingOptions20
            {
                Brightness = new FloatRange { Min = 0, Max = 100 },
                Contrast = new FloatRange { Min = -2, Max = 2 }
            });
            Dictionary<string, int> settings = converter.ConvertSettingsTo(new ImagingSettings20 { Brightness = 40, ColorSaturation = 50, Contrast = 1, Sharpness = 3 });
            Assert.Equal(new[] { "Brightness", "Contrast" }, options.Keys.ToArray());
            Assert.Equal(new[] { -2, -1, 0, 1, 2 }, options["Contrast"]);

            List<Dictionary<string, List<int>>> ranges;
            List<Dictionary<string, int>> values;
            Assert.True(ONVIFImageSettingsManager.ConvertFrom(ONVIFImageSettingsManager.ConvertTo(
                new List<Dictionary<string, List<int>>> { options }, new List<Dictionary<string, int>> { settings }), out ranges, out values));
            ONVIFImageSettingsManager manager = new ONVIFImageSettingsManager(ranges, values);
            Assert.Equal(Enumerable.Range(0, 101), manager.GetRange("Brightness"));
            Assert.Equal(40, manager.GetSetting("Brightness"));
            manager.SetSetting("Brightness", 101);
            Assert.Equal(40, manager.GetSetting("Brightness"));
            manager.SetSetting("Brightness", 60);

            Dictionary<string, int> received;
            Assert.True(ONVIFImageSettingsManager.ConvertFrom(ONVIFImageSettingsManager.ConvertTo(
                new Dictionary<string, int> { { "Brightness", manager.GetSetting("Brightness") } }), out received));
            ImagingSettings20 to_camera = converter.ConvertSettingsFrom(received);
            Assert.True(to_camera.BrightnessSpecified);
            Assert.Equal(60f, to_camera.Brightness);
            Assert.False(to_camera.ColorSaturationSpecified || to_camera.ContrastSpecified || to_camera.SharpnessSpecified);
        }

        [Fact]
        public void ASettingWithoutAValueStartsAtItsRangeAndTakesNoValueOutsideIt()
        {
            ONVIFImageSettingsManager manager = new ONVIFImageSettingsManager(
                new List<Dictionary<string, List<int>>> { new Dictionary<string, List<int>> { { "Contrast", new List<int> { -2, -1, 0, 1, 2 } } } },
                new List<Dictionary<string, int>> { new Dictionary<string, int>() });

            Assert.Equal(-2, manager.GetSetting("Contrast"));
            Assert.Equal(0, manager.GetSetting("Sharpness"));
            manager.SetSetting("Contrast", 1);
            Assert.Equal(-2, manager.GetSetting("Contrast"));
        }
    }
}
