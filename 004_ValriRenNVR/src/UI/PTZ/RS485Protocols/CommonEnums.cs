namespace ValriRen.NVR.UI.PTZ.RS485Protocols
{
    public class CommonEnums
    {
        public CommonEnums()
        {

        }
    }//...public class CommonEnums
}//...namespace ValriRen.NVR.UI.PTZ.RS485Protocols
