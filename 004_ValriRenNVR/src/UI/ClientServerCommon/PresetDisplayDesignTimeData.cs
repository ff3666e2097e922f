/*
 * Builds a collection of three fixed presets, numbered 1 to 3 with place names, that can serve as
 * sample data wherever a list of PresetsDisplay items is bound.
 */
using System.Collections.ObjectModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class PresetDisplayDesignTimeData : ObservableCollection<PresetsDisplay>
    {
        public PresetDisplayDesignTimeData() : base()
        {
            PresetsDisplay item;
            item = new PresetsDisplay();
            item.PresetNumber = 1;
            item.PresetName = "Front Door";
            this.Add(item);

            item = new PresetsDisplay();
            item.PresetNumber = 2;
            item.PresetName = "Shipping";
            this.Add(item);

            item = new PresetsDisplay();
            item.PresetNumber = 3;
            item.PresetName = "Receiving";
            this.Add(item);

        }
    }
}
