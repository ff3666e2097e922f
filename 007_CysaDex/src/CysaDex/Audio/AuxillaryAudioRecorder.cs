/*
 * Forwards auxiliary recording commands and queries for a camera, plus the recording-folder
 * lookup, to the remote procedure call object passed to the constructor. It keeps no state apart
 * from that object.
 */
using ValriRen.NVR.Utilities;
using ValriRen.RemoteAccess;
using System.Collections.Concurrent;
using ValriRen.NVR.Networking;

namespace CysaDex.Audio
{
    public class AuxillaryAudioRecorder
    {
        RemoteProcedureCalls _rpc;

        public AuxillaryAudioRecorder( RemoteProcedureCalls rpc )
        {
            _rpc = rpc;
        }

        public void StartAuxRecording( int cameraid )
        {
            _rpc.StartAuxRecording( cameraid );
        }

        public void StopAuxRecording( int cameraid )
        {
            _rpc.StopAuxRecording( cameraid );
        }

        /// <summary>
        /// Nothing is cached here, so each call asks the remote side again for the current state.
        /// </summary>
        public bool IsAuxRecording( int cameraid )
        {
            return _rpc.IsAuxRecording( cameraid );
        }

        public string GetAuxillaryRecordingFolder()
        {
            return _rpc.GetAuxillaryRecordingFolder();
        }
    }
}
