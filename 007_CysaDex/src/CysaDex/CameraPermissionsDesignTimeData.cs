/*
 * Design-time sample list of sixteen camera permission rows, IDs 1 to 16, each built with true and
 * an empty string.
 */
using System.Collections.ObjectModel;

namespace CysaDex
{
	public class CameraPermissionsDesignTimeData : ObservableCollection<CameraPermissionsDisplaySource>
	{
		public CameraPermissionsDesignTimeData()
		{
			for( int i = 1; i < 17; i++ )
			{
				Add( new CameraPermissionsDisplaySource( i, true, string.Empty ) );
			}
		}
	}
}
