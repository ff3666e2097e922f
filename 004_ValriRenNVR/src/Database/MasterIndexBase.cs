/*
 * Base for classes that send requests through a shared MasterIndexIORequestHandler, with a
 * RequestTimeout that starts at 4000.
 */
using ValriRen.NVR.Database.LowLevel;

namespace ValriRen.NVR.Database
{
    public class MasterIndexBase : DummyLoggingBase
    {
        protected MasterIndexIORequestHandler _indexio;

        public int RequestTimeout { get; set; }

        protected Constants _constants = new Constants();

        public MasterIndexBase(MasterIndexIORequestHandler indexio)
        {
            RequestTimeout = 4000;
            _indexio = indexio;
        }
    }
}
