namespace ValriRen.WPF.UI
{
    public class CameraPositioning
    {
        /// <summary>
        /// Slot-to-camera map: the array index is the display slot and the value is the camera
        /// number. Swaps keep it a permutation of 0..max_cameras-1, so each camera appears exactly
        /// once.
        /// </summary>
        private int[] _positions;

        //
        // CONSTRUCTORS
        //
        public CameraPositioning(int max_cameras)
        {
            // A negative max_cameras throws here; zero gives an empty grid where every lookup
            // returns -1.
            _positions = new int[max_cameras];
            for (int i = 0; i < _positions.Length; ++i)
            {
                _positions[i] = i;
            }
        }

        // swap camera in the zero based index 1 with camera at zero based index 2
        public bool Swap(int index1, int index2)
        {
            bool result = false;
            // Equal indexes are rejected, so swapping a slot with itself returns false and changes
            // nothing.
            if (index1 >= 0 && index2 >= 0 && index1 != index2 && index1 <= _positions.GetUpperBound(0) && index2 <= _positions.GetUpperBound(0))
            {
                int temp = _positions[index1];
                _positions[index1] = _positions[index2];
                _positions[index2] = temp;
                result = true;
            }
            return result;
        }

        // Get the zero based index for the camera number
        public int GetIndex(int camera_number)
        {
            int index = -1;
            for (int i = 0; i < _positions.Length; i++)
            {
                if (_positions[i] == camera_number)
                {
                    // Stop at the first match, which is the only one because the map stays a
                    // permutation.
                    index = i;
                    break;
                }
            }
            return index;
        }

        //
        // Get the camera number for the zero based index
        //
        public int GetCameraNumber(int index)
        {
            int camera_num = -1;
            if (index >= 0 && index < _positions.Length) camera_num = _positions[index];
            return camera_num;
        }
    }
}
