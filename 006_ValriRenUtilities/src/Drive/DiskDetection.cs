using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ValriRen.Utilities.Drive
{
	/// <summary>
	/// Receives the drive that was inserted.
	/// </summary>
	public delegate void DiskInsertedDelegate(DriveInfo drive_info);

	/// <summary>
	/// Receives the drive that was ejected.
	/// </summary>
	public delegate void DiskEjectedDelegate(DriveInfo drive_info);

	/// <summary>
	/// Raises DiskInserted or DiskEjected for drives of DetectDriveType; a form must pass its
	/// WndProc messages to FilterWndProcMessage.
	/// </summary>
	public class DiskDetection
	{
		public event DiskEjectedDelegate DiskEjected;
		public event DiskInsertedDelegate DiskInserted;

		private const int WM_DEVICECHANGE = 0x0219;       // device change event  
		private const int DBT_DEVICEARRIVAL = 0x8000;     // media has arrived
		private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;  // device is gone  
		private const uint DBTF_MEDIA = 0x0001;    // media comings and goings  

		private DriveType _detect_drive_type;

		public DriveType DetectDriveType
		{
			get { return _detect_drive_type; }
			set { _detect_drive_type = value; }
		}
		// Struct for parameters  
		[StructLayout(LayoutKind.Sequential)]
		private struct DEV_BROADCAST_VOLUME
		{
			public UInt32 Size;        //Size of structure
			public UInt32 DeviceType;  //0x2=DBT_DEVTEP_VOLUME
			public UInt32 Reserved;    //0
			public UInt32 UnitMask;    //Low order bit = A...
			public UInt32 Flags;       //0x01=DBTF_MEDIA, 0x02=DBTF_NET
		}

		public  DiskDetection()
		{
		   _detect_drive_type = DriveType.CDRom;
		}

		public void FilterWndProcMessage(ref Message message)
		{
			if (message.Msg == WM_DEVICECHANGE)
			{
				DriveInfo drive_info;
				switch (message.WParam.ToInt32())
				{
					case DBT_DEVICEARRIVAL:
						if (GetDrive(message.LParam, out drive_info, _detect_drive_type) == true)
						{
							// Handlers run on a new thread, so they must marshal back to the UI
							// thread before touching controls.
							Thread t = new Thread(DoDiskInserted);
							t.Start(drive_info);
						}
						break;

					case DBT_DEVICEREMOVECOMPLETE:
						//special fix for the 'no disk present' so we can get information about the last disk ejected from detect drive
						if (_detect_drive_type == DriveType.Removable) _detect_drive_type = DriveType.NoRootDirectory;

						if (GetDrive(message.LParam, out drive_info, _detect_drive_type) == true)
						{
							Thread eject_thread = new Thread(DoDiskEjected);
							eject_thread.Start(drive_info);
						}
						
						//Special fix) swap back the variable if it was tampered with earlier
						if (_detect_drive_type == DriveType.NoRootDirectory) _detect_drive_type = DriveType.Removable;
						break;

					default:
						break;
				}
			}
		}

		private void DoDiskInserted(object drive_info)
		{
			DriveInfo info = (DriveInfo)drive_info;
			if (DiskInserted != null)
				DiskInserted(info);
		}

		private void DoDiskEjected(object drive_info)
		{
			DriveInfo info = (DriveInfo)drive_info;
			if (DiskEjected != null)
				DiskEjected(info);
		}

		private enum DeviceTypes : uint
		{
			DBT_DEVTYP_OEM = 0x0,       //oem-defined device type
			DBT_DEVTYP_DEVNODE = 0x00000001,  //devnode number  
			DBT_DEVTYP_VOLUME = 0x00000002,   //logical volume
			DBT_DEVTYP_PORT = 0x00000003,     //serial, parallel  
			DBT_DEVTYP_NET = 0x00000004,      //network resource
		}

		private bool GetDrive(IntPtr lParam, out DriveInfo drive_info, DriveType detect_drive_type)
		{
			bool drive_found = false;
			drive_info = null;

			string drive_string = string.Empty;

			DEV_BROADCAST_VOLUME vol;

			// LParam is read as a volume broadcast before DeviceType is checked.
			vol = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_VOLUME));

			// Both branches accept a volume, with or without the media flag, so any volume change
			// of the wanted drive type matches.
			if (vol.DeviceType == (uint)DeviceTypes.DBT_DEVTYP_VOLUME && (vol.Flags & DBTF_MEDIA) == DBTF_MEDIA)
			{
				drive_string = FirstDriveFromMask(vol.UnitMask).ToString();
				DriveInfo info = new DriveInfo(drive_string);

				if (info.DriveType == detect_drive_type)
				{
					drive_info = info;
					drive_found = true;
				}
			}

			if (vol.DeviceType == (uint)DeviceTypes.DBT_DEVTYP_VOLUME && (vol.Flags & DBTF_MEDIA) == 0x0)
			{
				drive_string = FirstDriveFromMask(vol.UnitMask).ToString();
				DriveInfo info = new DriveInfo(drive_string);

				if (info.DriveType == detect_drive_type)
				{
					drive_info = info;
					drive_found = true;
				}
			}

			return drive_found;
		}

		/// <summary>
		/// Gives the letter of the lowest set bit. Example: mask 0x4 yields 'C'. A zero mask yields
		/// the character after 'Z'.
		/// </summary>
		private char FirstDriveFromMask(UInt32 unitMask)
		{
			int i = 0;

			for (; i < 26; ++i)
			{
				if ((unitMask & 0x01) == 0x01)
				{
					break;
				}

				unitMask = unitMask >> 1;
			}

			return (char)(i + 'A');
		}
	}
}
