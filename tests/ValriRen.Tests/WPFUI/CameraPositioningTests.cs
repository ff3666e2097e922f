/*
 * Tests the two slot maps: CameraPositioning over plain camera numbers and CameraPositioning2 over
 * GRID_CAMERA values.
 */
using ValriRen.WPF.UI;
using Xunit;
using GridCamera = ValriRen.WPF.UI.CameraPositioning2.GRID_CAMERA;

namespace ValriRen.Tests.WPFUI
{
    public class CameraPositioningTests
    {
        [Fact]
        public void ASwapMovesTheCamerasBetweenSlots()
        {
            CameraPositioning positions = new CameraPositioning(4);
            // Slots start holding their own numbers, so swapping slots 0 and 3 leaves camera 3 in
            // slot 0 and camera 0 in slot 3. An out-of-range slot (4) or a self swap returns
            // false, and reading slot 4 gives -1.
            Assert.True(positions.Swap(0, 3));
            Assert.Equal(3, positions.GetIndex(0));
            Assert.Equal(3, positions.GetCameraNumber(0));
            Assert.Equal(0, positions.GetCameraNumber(3));
            Assert.False(positions.Swap(0, 4));
            Assert.False(positions.Swap(2, 2));
            Assert.Equal(-1, positions.GetCameraNumber(4));
        }

        [Fact]
        public void GridSlotsSwapAndReportTheChannelsWithoutASite()
        {
            CameraPositioning2 positions = new CameraPositioning2(3);
            positions.UpdateIndex(0, new GridCamera(0, 5, 10));
            positions.UpdateIndex(1, new GridCamera(1, 6, 11));
            Assert.True(positions.Swap(0, 1));
            Assert.Equal(1, positions.GetPosition(new GridCamera(0, 5, 10)));
            Assert.Equal(0, positions.GetPosition(new GridCamera(1, 6, 11)));
            // A lookup whose third value is -1 still finds 11, so the match does not depend on the
            // third value.
            Assert.Equal(11, positions.GetChannelIndex(new GridCamera(1, 6, -1)));
            Assert.False(positions.Swap(1, 3));

            // A first value of -1 puts the entry in GetUnassignedChannels (12). The site list
            // gives first values in slot order after the swap: 1, 0.
            positions.UpdateIndex(2, new GridCamera(-1, 2, 12));
            Assert.Equal(new[] { 12 }, positions.GetUnassignedChannels());
            Assert.Equal(new[] { 1, 0 }, positions.GetSiteIndexList());
        }
    }
}
