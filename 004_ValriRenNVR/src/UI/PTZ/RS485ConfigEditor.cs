namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Edits the device's RS485Config in a property grid; OK writes it back to the device.
    /// </summary>
    public class RS485ConfigEditor : PTZConfigEditor<RS485Config>
    {
    }
}
