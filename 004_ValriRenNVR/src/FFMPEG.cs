/*
 * Declares the result codes and the encoder and decoder contracts that frame coding components
 * implement; no coding logic lives here.
 */
using System;
using System.Drawing;
using ValriRen.WCF.Utilities;
using AForge;
using AForge.Vision;
using ValriRen.NVR.Logging;
using ValriRen.NVR.Networking;

namespace ValriRen.NVR
{
	namespace FFMPEG
	{
		public enum FFMPEGResult { Timeout, Error, Success, NoFrameParsed };

		/// <summary>
		/// It has no access modifier, so it is internal to its assembly, unlike the public
		/// IFrameDecoder.
		/// </summary>
		interface IFrameEncoder
		{
			int GOPLength { get; set; }
			TimeSpan EncodeTimeout { get; set; }
			ILogMessaging Logging { get; set; }
			void Initialize(Size resolution);
			void Encode(FrameData fd);
			void Encode(SearchImage si, Size resolution);
			/// <summary>
			/// The encoded output comes back through vop_data, not a return value.
			/// </summary>
			void Encode(int packet_id, byte[] image_data, Size resolution, out byte[] vop_data);
		}

		public interface IFrameDecoder
		{			
			TimeSpan DecodeTimeout { get; set; }
			int AveragePacketSize { get; }
			int AverageDecodedSize { get; }
			int InvalidPackets { get; }
			int DecodeFailures { get; }
			ILogMessaging Logging { get; set; }
			byte[] Decode(FrameData fd, byte[] waiting_for_data_image);
			byte[] Decode(SearchImage si, byte[] waiting_for_data_image);
			byte[] Decode(byte[] data);
			/// <summary>
			/// last_packetid is passed by ref, so an implementation may update the caller's value
			/// between calls.
			/// </summary>
			byte[] Decode(byte[] data, ref int last_packetid, byte[] waiting_for_data_image);
		}
	}
}
