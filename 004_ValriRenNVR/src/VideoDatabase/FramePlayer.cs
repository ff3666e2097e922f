/*
 * Plays back the frames listed in FrameIndextable.TimeIndex by raising GotFrame with each frame's
 * time and position. Play and GetFrame run on thread pool threads. Play first stops any running
 * loop through a flag-and-signal handshake guarded by _sync_stop. Frame steps and the current
 * position are guarded by _sync_play, and GotFrame handlers run while that lock is held. When a
 * step leaves the index, AttemptToReadPast lets the subscriber cancel playback or let it continue.
 * A positive play speed skips frames, and a negative one adds a delay between frames.
 * FrameIndextable must be set before any frame call.
 */
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;
using System.Linq;
using System.Threading;

namespace ValriRen.NVR.VideoDatabase
{
	public class FramePlayer
	{
		[Serializable()]
		public class FrameInformation
		{
			public DateTime Time { get; set; }
			public int Position { get; set; }

			public FrameInformation()
			{

			}

			public FrameInformation(DateTime time, int position)
			{
				Time = time;
				Position = position;
			}
		}

		public enum PlayDirection { Forward, Reverse, SingleForward, SingleReverse, Stop }

		public class FrameInformationEventArgs : EventArgs
		{
			public bool Cancel { get; set; }
			public FrameInformation Frame { get; set; }
			public PlayDirection Direction { get; set; }

			public FrameInformationEventArgs(FrameInformation frame_information)
			{
				Direction = PlayDirection.Forward;
				Cancel = false;
				Frame = frame_information;
			}
		}
		public event EventHandler<FrameInformationEventArgs> GotFrame;

		public event EventHandler<FrameInformationEventArgs> AttemptToReadPast;

		/// <summary>
		/// Zero-based index of the last frame delivered; -1 before any.
		/// </summary>
		int _last_position = -1;

		/// <summary>
		/// When true, playback never sleeps, and single steps also apply the fast speed.
		/// </summary>
		public bool ServingToRemote { get; set; }

		object _sync_stop = new object();

		bool _stop_play = false;
		bool _is_playing = false;

		int _play_speed = 0;
		object _play_speed_sync = new object();

		public FramePlayer()
		{
			ServingToRemote = false;
		}

		object _sync_play = new object();
		/// <summary>
		/// Ensures that the clamped boundary frame is delivered only once after a fast step
		/// overshoots the index.
		/// </summary>
		bool _read_past_end = false;
		FramePlayer.PlayDirection _last_play_direction = FramePlayer.PlayDirection.Forward;

		public VideoFileFrameIndexTable FrameIndextable { get; set; }
		public string FrameIndextableSourceFile { get; set; }
		public DatafileInfo DatafileInformation { get; set; }

		public void GetFrame(int position)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(_GetFrame, position);
		}

		/// <summary>
		/// The position is zero-based, and out-of-range values are ignored. Direction in the event
		/// always stays at its default, Forward.
		/// </summary>
		private void _GetFrame(object state)
		{
			lock (_sync_play)
			{
				_last_position = (int)state;

				if (FrameIndextable.TimeIndex.Count > 0 && _last_position < FrameIndextable.TimeIndex.Count)
				{
					if (GotFrame != null)
					{
						GotFrame(this, new FrameInformationEventArgs(new FrameInformation(FrameIndextable.TimeIndex[_last_position], _last_position)));
					}
				}
			}
		}

		/// <summary>
		/// Takes a one-based position. For example, position 1 reads TimeIndex[0] and returns it
		/// with Position 1. Position 0 or a position past Count returns null.
		/// </summary>
		public FrameInformation GetFrameInformation(int position)
		{
			FrameInformation result = null;

			position--;
			if (position > -1 && position < FrameIndextable.TimeIndex.Count)
			{
				var tm = FrameIndextable.TimeIndex[position];
				position++;
				result = new FrameInformation(tm, position++);
			}

			return result;
		}

		/// <summary>
		/// Returns the last index plus one, capped at Count - 1. For example, -1 gives 0, and with
		/// Count 10 a last index of 9 gives 10, capped to 9.
		/// </summary>
		public int GetCurrentPosition()
		{
			int result = 0;
			lock (_sync_play)
			{
				result = _last_position + 1;
				if (FrameIndextable != null)
				{
					if (result >= FrameIndextable.TimeIndex.Count)
						result = FrameIndextable.TimeIndex.Count - 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Stored as the zero-based last index, so the next forward step delivers position + 1.
		/// </summary>
		public void SetCurrentPosition(int position)
		{
			lock (_sync_play)
			{
				_last_position = position;
			}
		}

		/// <summary>
		/// The step can be larger than 1 at fast speeds. Example with Count 100: from 95, a step of
		/// 10 reaches 105. In continuous mode with speed above 0, the position is clamped to 99,
		/// that frame is delivered and the flag is set. The next step reaches 109. This time
		/// nothing is delivered, and AttemptToReadPast receives the last frame's time with position
		/// 109. Single steps are never clamped.
		/// </summary>
		private bool _GetNextFrame(int camera, int direction, FramePlayer.PlayDirection direction_enum)
		{
			bool result = false;
			lock (_sync_play)
			{
			_last_position += direction;
			System.Diagnostics.Debug.WriteLine("_GetNextFrame direction " + direction + " last pos : " + _last_position + " " + FrameIndextable.TimeIndex.Count);
			if (_last_position < FrameIndextable.TimeIndex.Count && _last_position >= 0)
			{
				_read_past_end = false;
				result = true;
				DoGotFrame();
			}
			else
			{
				if(GetPlaySpeed() > 0 && !_read_past_end)
				{
					if(direction_enum == PlayDirection.Forward || 
						direction_enum == PlayDirection.Reverse)
					{
						if (_last_position < 0) _last_position = 0;
						if (_last_position >= FrameIndextable.TimeIndex.Count) _last_position = FrameIndextable.TimeIndex.Count - 1;
						result = true;
						DoGotFrame();
						_read_past_end = true;
					 }
				}
			}
				
			// Without a subscriber, an overshoot that was not clamped returns false, which ends
			// the play loop.
			if (_last_position >= FrameIndextable.TimeIndex.Count || _last_position < 0)
			{
				if (AttemptToReadPast != null)
				{
					FrameInformation fi = null;
					if (_last_position >= FrameIndextable.TimeIndex.Count)
						fi = new FrameInformation(FrameIndextable.TimeIndex[FrameIndextable.TimeIndex.Count - 1], _last_position);
					if (_last_position < 0)
						fi = new FrameInformation(FrameIndextable.TimeIndex[0], _last_position);

					FrameInformationEventArgs fia = new FrameInformationEventArgs(fi);
					fia.Direction = direction_enum;
					AttemptToReadPast(this, fia);
					result = !fia.Cancel;
				}
			}
			}

			return result;
		}

		/// <summary>
		/// Reports _last_play_direction, the direction of the latest Play call, rather than the
		/// direction of this step.
		/// </summary>
		private void DoGotFrame()
		{
			if (GotFrame != null)
			{
				FrameInformation info = new FrameInformation(FrameIndextable.TimeIndex[_last_position], _last_position);

				info.Position = _last_position;
				FrameInformationEventArgs fi = new FrameInformationEventArgs(info);

				fi.Direction = _last_play_direction;

				GotFrame(this, fi);
			}
		}

		/// <summary>
		/// Records the direction before the loop starts, and returns whether the work item was
		/// queued.
		/// </summary>
		public bool Play(int camera, FramePlayer.PlayDirection direction)
		{
			_last_play_direction = direction;
			return System.Threading.ThreadPool.QueueUserWorkItem(_Play, new PlayParameters(camera, direction));
		}
		public FramePlayer.PlayDirection LastPlayDirection()
		{
			return _last_play_direction;
		}
		private AutoResetEvent _signal;
		/// <summary>
		/// Sets the stop flag. If a loop is running, it creates a signal and blocks the calling
		/// thread until the loop acknowledges, either through _IsStopRequested or at its own exit.
		/// The flag is cleared afterwards so the new loop can run.
		/// </summary>
		private void _Stop()
		{

			AutoResetEvent signal = null;
			lock (_sync_stop)
			{
				_stop_play = true;
				if (_is_playing)
				{
					_signal = new AutoResetEvent(false);
					signal = _signal;
				}
			}
			if (signal != null)
			{
				signal.WaitOne();
				signal.Reset();
			}
			lock (_sync_stop)
			{
				_stop_play = false;
			}
		}

		/// <summary>
		/// Seeing the flag marks playback as stopped and releases the thread waiting in _Stop.
		/// </summary>
		private bool _IsStopRequested()
		{
			bool result = false;
			lock (_sync_stop)
			{
				result = _stop_play;

				if (result)
				{
					_is_playing = false;
					if (_signal != null)
					{
						_signal.Set();
						_signal = null;
					}
				}
			}

			return result;
		}

		public bool IsPlaying()
		{
			return _GetIsPlaying();
		}

		private bool _GetIsPlaying()
		{
			bool result = false;
			lock (_sync_stop)
			{
				result = _is_playing;
			}

			return result;
		}

		private void _SetIsPlaying(bool playing)
		{
			lock (_sync_stop)
			{
				_is_playing = playing;
			}
		}

		public int GetPlaySpeed()
		{
			int result = 0;
			lock (_play_speed_sync)
			{
				result = _play_speed;
			}

			return result;
		}
		
		const int MAX_PLAY_SPEED = 30;
		/// <summary>
		/// Clamps the speed to -30..30; for example, 45 becomes 30.
		/// </summary>
		public void SetPlaySpeed(int speed)
		{
			if (speed > MAX_PLAY_SPEED) speed = MAX_PLAY_SPEED;
			if (speed < -MAX_PLAY_SPEED) speed = -MAX_PLAY_SPEED;

			lock (_play_speed_sync)
			{
				_play_speed = speed;
			}
		}

		/// <summary>
		/// For a fast request, a positive speed is the number of extra frames per step, and a
		/// negative speed gives 0. Otherwise the result is a delay in milliseconds: locally, -4
		/// gives 60 and a positive speed gives 0; when serving to a remote, it is always 0.
		/// </summary>
		int _GetPlaySpeed(bool fast_request)
		{
			int result = GetPlaySpeed();

			if (fast_request)
			{
				if(result < 0)
					result = 0;
			}
			else
			{
				if (!ServingToRemote)
				{
					if (result > 0) result = 0;
					else result = Math.Abs(result) * 15;
				}
				else
					result = 0;
			}

			return result;
		}

		class PlayParameters
		{
			public int Camera { get; set; }
			public FramePlayer.PlayDirection Direction { get; set; }
			public PlayParameters(int camera, FramePlayer.PlayDirection direction)
			{
				Camera = camera;
				Direction = direction;
			}
		}

		/// <summary>
		/// For Stop, neither branch below runs, so Play with Stop only halts the current loop.
		/// </summary>
		private void _Play(object state)
		{
			_Stop();

			PlayParameters pp = (PlayParameters)state;
			bool next_frame = false;
			int dir = 1;

			switch (pp.Direction)
			{
				case PlayDirection.Forward:
					dir = 1;
					break;
				case PlayDirection.Reverse:
					dir = -1;
					break;
				case PlayDirection.SingleForward:
					dir = 1;
					break;
				case PlayDirection.SingleReverse:
					dir = -1;
					break;
				case PlayDirection.Stop:
					break;
				default:
					break;
			}

			bool stop_request = false;
			if (pp.Direction == PlayDirection.Forward || pp.Direction == PlayDirection.Reverse)
			{
				_SetIsPlaying(true);
				do
				{
					int slow = _GetPlaySpeed(false);

					if (slow > 0)
						System.Threading.Thread.Sleep(slow);

					int fast = _GetPlaySpeed(true);
					if (fast > 0)
					{
						// The step is dir + fast. For example, speed 3 in reverse gives -1 + -3 =
						// -4.
						if (pp.Direction == PlayDirection.Reverse) fast *= -1;
					}

					stop_request = _IsStopRequested();
					if (!stop_request)
					{
						next_frame = _GetNextFrame(pp.Camera, dir + fast, pp.Direction);
					}
					else next_frame = false;

				} while (next_frame);
				// The loop ended on its own, at the end of the index or by cancellation, so it
				// clears the playing flag and releases any waiter itself.
				if (!stop_request)
				{
					lock (_sync_stop)
					{
						_is_playing = false;
						if (_signal != null)
						{
							_signal.Set();
							_signal = null;
						}
					}
				}
			}

			// Locally a single step moves exactly one frame. When serving to a remote, it also
			// adds the fast speed.
			if (pp.Direction == PlayDirection.SingleForward || pp.Direction == PlayDirection.SingleReverse)
			{
				int fast = 0;
				if (ServingToRemote)
				{
					fast = _GetPlaySpeed(true);
					if (fast > 0)
					{
						if (pp.Direction == PlayDirection.SingleReverse) fast *= -1;
					}


				}

				next_frame = _GetNextFrame(pp.Camera, dir + fast, pp.Direction);

			}
		}
	}
}
