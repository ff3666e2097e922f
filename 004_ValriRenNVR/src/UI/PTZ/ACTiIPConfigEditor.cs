namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Edits the device's ACTiIPConfig in a property grid; OK writes it back to the device.
    /// </summary>
    public class ACTiIPConfigEditor : PTZConfigEditor<ACTiIPConfig>
    {
    }
}
