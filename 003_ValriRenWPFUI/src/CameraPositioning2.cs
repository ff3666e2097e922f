/*
 * Keeps a fixed-size table that maps each grid position to a site, camera and channel triple,
 * where -1 means not assigned. The constructor fills slot n with camera n and no site or channel.
 * Callers then assign sites, swap or overwrite slots, and find one field of a triple from the
 * other two. Each lookup scans the table in order and returns the first match, or -1 if nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ValriRen.WPF.UI
{
	public class CameraPositioning2
	{
		/// <summary>
		/// Value holder for one grid slot; IsSet is true only when all three fields are zero or
		/// more.
		/// </summary>
		public class GRID_CAMERA
		{
			public int Site { get; set; }

			public int Camera { get; set; }

			public int Channel { get; set; }

            public GRID_CAMERA()
            {				
				Site = -1;
				Camera = -1;
                Channel = -1;
            }

			public GRID_CAMERA(int site, int camera, int channel)
			{                
                Site = site;
                Camera = camera;
                Channel = channel;
			}

			/// <summary>
			/// Copies the fields into a new object, so later changes to either copy don't affect
			/// the other.
			/// </summary>
			public GRID_CAMERA(GRID_CAMERA gcamera)
			{
                Site = gcamera.Site;
                Camera = gcamera.Camera;
                Channel = gcamera.Channel;
			}

            public bool IsSet()
            {
				return (Site > -1 && Camera > -1 && Channel > -1);
            }

            public override string ToString()
            {
                return "Site:" + Site.ToString() + ", Channel:" + Channel.ToString() + ", Camera:" + Camera.ToString();
            }
		}

		 /// <summary>
		 /// Its length is fixed by the constructor, and every slot holds an object from then on.
		 /// </summary>
		 GRID_CAMERA[] _positions;

        /// <summary>
        /// Constructor - default Site and Channel index to -1
        /// </summary>
        public CameraPositioning2(int max_cameras)
		{
			// For example, max_cameras 3 gives slots (site -1, camera 0, channel -1), (-1, 1, -1)
			// and (-1, 2, -1).
			_positions = new GRID_CAMERA[max_cameras];
            for (int index = 0; index < _positions.Length; index++)
            {
                GRID_CAMERA gpos = new GRID_CAMERA(-1, index, -1);                
                _positions[index] = gpos;
            }
		}

        /// <summary>
        /// Sets Site index at position
        /// </summary>
        public void SetSiteIndex(int site, int position)
        {
            Debug.WriteLine("SetSiteIndex(int site, int position) : site, position:" + site.ToString() + ", " + position.ToString());
            // Only positions below the table length are written; larger positions are ignored
            // without notice.
            if (position < _positions.Length)
                _positions[position].Site = site;
        }

		public void SetSiteIndex(int site)
		{
			for (int index = 0; index < _positions.Length; index++)
			{
				SetSiteIndex(site, index);
			}
		}

		/// <summary>
		/// Returns false for a negative index, equal indices or an index past the end. Otherwise it
		/// swaps copies, so references that callers already hold stop being part of the table.
		/// Example: Swap(0, 2) on a fresh table of 3 puts camera 2 in slot 0 and camera 0 in slot
		/// 2.
		/// </summary>
		public bool Swap(int index1, int index2)
		{
			bool result = false;

			if (index1 > -1 && index2 > -1)
			{
				if (index1 != index2)
				{
					if (index1 <= _positions.GetUpperBound(0) && index2 <= _positions.GetUpperBound(0))
					{
						GRID_CAMERA gcamera = new GRID_CAMERA(_positions[index1]);
						_positions[index1] = new GRID_CAMERA(_positions[index2]);
						_positions[index2] = gcamera;

						result = true;
					}
				}
			}
			return result;
		}

        /// <summary>
        /// Get channel index
        /// </summary>
		public int GetChannelIndex(GRID_CAMERA gcamera)
		{
            int result = -1;		

			// Both key fields must be zero or more, or the result is -1 without a scan.
			if (gcamera.Camera > -1 && gcamera.Site > -1)
			{			
				for (int e = 0; e < _positions.Length; e++)
				{
					if (_positions[e].Camera == gcamera.Camera && _positions[e].Site == gcamera.Site)
					{
						result = _positions[e].Channel;
						break;
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Get camera index
        /// </summary>
        public int GetCameraIndex(GRID_CAMERA gcamera)
		{
			int result = -1;

			if (gcamera.Channel > -1 && gcamera.Site > -1)
			{			
				for (int e = 0; e < _positions.Length; e++)
				{
					if (_positions[e].Channel == gcamera.Channel && _positions[e].Site == gcamera.Site)
					{
						result = _positions[e].Camera;
						break;
					}
				}
			}
			return result;
		}

        /// <summary>
        /// Get site index
        /// </summary>
        public int GetSiteIndex(GRID_CAMERA gcamera)
		{
			int result = -1;

			if (gcamera.Channel > -1 && gcamera.Camera > -1)
			{				
				for (int e = 0; e < _positions.Length; e++)
				{
					if (_positions[e].Channel == gcamera.Channel && _positions[e].Camera == gcamera.Camera)
					{
						result = _positions[e].Site;
						break;
					}
				}
			}
			return result;
		}

        /// <summary>
        /// get grid camera position
        /// </summary>
        public int GetPosition(GRID_CAMERA gcamera)
        {
            int position = -1;
            for (int index = 0; index < _positions.Length; index++)
            {
                // Matches on camera and channel only, ignoring site, and has no -1 guard. On a
                // fresh table, camera 1 with channel -1 therefore returns position 1.
                if (_positions[index].Camera == gcamera.Camera && _positions[index].Channel == gcamera.Channel)
                {
                    position = index;
                    break;
                }
            }
            return position;
        }

        /// <summary>
        /// Updates the index at position with specified grid camera struct
        /// </summary>
        public void UpdateIndex(int position, GRID_CAMERA gcamera)
        {
            if (position > -1)
            {
                // Stores a copy, so the caller's object stays separate from the table.
                _positions[position] = new GRID_CAMERA(gcamera);
            }            
        }

		/// <summary>
		/// Get the list of site index assigned in  grid
		/// </summary>
		public List<int> GetSiteIndexList()
		{
			// Returns the distinct sites in slot order, leaving out unassigned (-1) sites.
			List<int> listIntSites = new List<int>();
			for (int e = 0; e < _positions.Length; e++)
			{
				if (_positions[e].Site > -1)
				{
					if (!listIntSites.Contains(_positions[e].Site))
						listIntSites.Add(_positions[e].Site);
				}
			}

			return listIntSites;
		}

        /// <summary>
        /// returns the gridcamera structure at index
        /// </summary>
        public GRID_CAMERA GetCamera(int index)
        {
            // An out-of-range index yields a new unset object. An in-range index yields the stored
            // instance itself, so changes to it change the table.
            GRID_CAMERA gcamera = new GRID_CAMERA();

            if (index >= 0)
            {
                if (index < _positions.Length)
                    gcamera = _positions[index];
            }
            return gcamera;
        }

        /// <summary>
        /// gets channels do not have site
        /// </summary>
        public List<int> GetUnassignedChannels()
		{
			// Adds the channel of each slot that has a negative site. On a fresh table these
			// channels are all -1.
			List<int> list_unassigned_channels = new List<int>();
			for (int e = 0; e < _positions.Length; e++)
			{
                if (_positions[e].Site < 0)
                    list_unassigned_channels.Add(_positions[e].Channel);
			}
			return list_unassigned_channels;
		}
	}
}
