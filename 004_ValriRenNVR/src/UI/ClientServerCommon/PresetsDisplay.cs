/*
 * Holds one preset's number together with the name shown for it.
 */
namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class PresetsDisplay
    {
        public int PresetNumber { get; set; }
        public string PresetName { get; set; }
    }
}
