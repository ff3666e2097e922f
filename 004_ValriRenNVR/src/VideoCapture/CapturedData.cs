/*
 * Pairs one captured image stream, which may be null, with a property bag that the constructor
 * creates empty.
 */
using ValriRen.NVR.Utilities;
using System.IO;

namespace ValriRen.NVR.VideoCapture
{
    public class CapturedData
    {
        public MemoryStream Data { get; set; }
        public BasicPropertyBag Properties { get; set; }
        public CapturedData()
        {
            Properties = new BasicPropertyBag();
        }
    }
}
