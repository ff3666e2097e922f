/*
 * Sets the contract for a transfer that can be queued, cancelled and checked for activity, reports
 * progress and completion through events, and carries a settable reference ID.
 */
namespace ValriRen.WPF.UI.FileTransfer
{
    public delegate void TransferCompletedDelegate(object state, TransferCompleteEventArgs e);
    public delegate void TransferProgressDelegate(object state, TransferProgressEventArgs e);

    public interface ITransfer
    {
        event TransferProgressDelegate TransferProgress;
        event TransferCompletedDelegate TransferComplete;
        string ReferenceID { get; set; }        
        void Cancel();
        void QueueStart();
        bool IsDownloading();
    }
}
