/*
 * Byte-sized codes for data file kinds; Other is 9, not 4.
 */
using System.Xml.Serialization;

namespace ValriRen.NVR.Database
{
    public enum DatafileTypes : byte
    {
        Placeholder = 0,
        Video = 1,
        Sound = 2,
        Picture = 3,
        Other = 9
    }

}
