/*
 * Numbers the context menu entries explicitly from 0 to 16. default(ContextMenuEnums) is
 * LiveMotionMenu, and separator is an ordinary member with value 16.
 */
namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Context menu entries
    /// </summary>
    public enum ContextMenuEnums
    {
        LiveMotionMenu = 0,
        LiveMaskMenu = 1,
        LiveImageZoom = 2,
        LiveMenuSetup = 3,
        LiveSaveSnapshot = 4,
        LiveSearchCamera = 5,
        LiveSearchCameraQuick = 6,
        LiveOptions = 7,
        LiveExit = 8,
        LiveResetCameraOrder = 9,
        LivePTZControl = 10,
        LiveAudio = 11,
        LiveRecordNow = 12,
        LiveAddToMultiSite = 13,
        LiveImageAdjustMenu = 14,
        LiveFindCamera = 15,
        separator = 16,
    }
}
