/*
 * Plays a camera's live audio locally by polling a remote session for sample chunks and feeding
 * them to a wave player. Each instance gets a fresh GUID session ID, and every remote call sends
 * it. TurnOnLocalAudio fetches the sample format, builds the player and starts a 100 ms polling
 * timer. TurnOffLocalAudio stops that timer and the player, so it has to come after a TurnOn call.
 */
using static ValriRen.NVR.FFMPEG.WaveCapturePlayer;
using ValriRen.RemoteAccess;
using System;
using System.Threading;
using ValriRen.NVR.Networking;

namespace CysaDex.Audio
{
    public class RemoteWavePlayer
    {
        WavePlayer _wave_player;
        RemoteProcedureCalls _rpc;
        Timer _t;
        int _is_busy;
        bool _local_audio_on;

        public string SessionID { get; set; }

        public int CameraID { get; set; }

        public RemoteWavePlayer(RemoteProcedureCalls rpc, int cameraid)
        {
            _rpc = rpc;
            CameraID = cameraid;
            SessionID = Guid.NewGuid().ToString();
        }

        public bool CanSupportLiveAudio()
        {
            return _rpc.CanSupportLiveAudio( SessionID, CameraID );
        }

        public bool ToggleAudio()
        {
           return _rpc.ToggleAudio( SessionID, CameraID, false );
        }

        public void TurnOnLocalAudio()
        {
            WavePlayerSpecifications s = _rpc.GetWavePlayerSpecifications( SessionID );

            _wave_player = new WavePlayer( s.SampleRate, s.Bits, s.Channels );

            _t = new Timer( new TimerCallback( _t_play ), null, 100, 100 );

            _local_audio_on = true;
        }

        public void TurnOffLocalAudio()
        {
            _t.Change( -1, -1 );

            if( _wave_player != null )
            {
                _wave_player.Stop();
                _wave_player = null;
            }

            _local_audio_on = false;
        }

        public bool IsLocalAudioOn( int cameraid )
        {
            return (cameraid == CameraID && true == _local_audio_on);
        }

        private void _t_play( object state )
        {
            // The interlocked flag lets only one tick fetch at a time. If a remote call takes
            // longer than the 100 ms period, later ticks are skipped rather than queued behind it.
            if( 0 == Interlocked.CompareExchange( ref _is_busy, 1, 0 ) )
            {
                byte[] c = _rpc.GetNextSample( SessionID, CameraID );

                // The player is checked only after the fetch returns, since TurnOffLocalAudio may
                // have cleared it on another thread in the meantime.
                if( _wave_player != null )
                {
                    _wave_player.AddSamples( c );
                }

                _is_busy = 0;
            }
        }
    }
}
