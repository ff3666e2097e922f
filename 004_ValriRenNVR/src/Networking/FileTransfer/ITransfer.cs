/*
 * Defines a cancellable transfer that reports progress and completion through two events and
 * carries a settable reference string.
 */
namespace ValriRen.NVR.Networking.FileTransfer
{
    /// <summary>
    /// Both delegates pass a caller state object first, then the event arguments.
    /// </summary>
    public delegate void TransferProgressDelegate( object state, TransferProgressEventArgs e );
    public delegate void TransferCompletedDelegate( object state, TransferCompleteEventArgs e );

    public interface ITransfer {
        event TransferProgressDelegate TransferProgress;
        event TransferCompletedDelegate TransferComplete;
        string ReferenceID { get; set; }
        void Cancel();
        void QueueStart();
        bool IsTransferring();
    }
}
