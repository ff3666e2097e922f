/*
 * A progress callback gets caller state and a bool message-update callback.
 */
namespace ValriRen.NVR.UI.ProgressUI
{
    public delegate bool ProgressCallbackDelegate(object state, ProgressUIUpdateCallbackDelegate cb);
    public delegate bool ProgressUIUpdateCallbackDelegate(string message);
}
