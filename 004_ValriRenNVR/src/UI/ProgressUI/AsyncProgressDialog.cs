/*
 * Runs a caller-supplied job and returns its boolean outcome, with options carried by
 * ProgressDialogInitArgs. Every ShowDialog overload builds or completes an args object and passes
 * it to ShowDialog(ProgressDialogInitArgs), which branches on Owner. With no owner, the job runs
 * on a new thread while the calling thread blocks on an AutoResetEvent until the worker signals.
 * With an owner, the args go to a SelectionMenu and its dialog result is returned.
 */
using System;
using System.Threading;

using System.Windows;
using System.Windows.Controls;


namespace ValriRen.NVR.UI.ProgressUI
{
    /// <summary>
    /// Options shared by the caller, the dialog and the worker thread; the no-owner path also
    /// writes the job's result back into it.
    /// </summary>
    public class ProgressDialogInitArgs
    {

        /// <summary>
        /// the state object passed to the worker method.
        /// </summary>
        public object State { get; set; }

        /// <summary>
        /// the asynchronous job we want to perform.
        /// </summary>
        public ProgressCallbackDelegate Callback { get; set; }

        /// <summary>
        /// the owner of the dialog
        /// </summary>
        public Window Owner { get; set; }

        public WindowStartupLocation StartupLocation { get; set; }

        public Size WindowSize { get; set; }

        public string TopMessage { get; set; }

        public string BottomMessage { get; set; }

        public string FailureMessage { get; set; }

        public string SuccessMessage { get; set; }

        public string CancellationMessage { get; set; }

        public bool SupportsCancellation { get; set; }

        /// <summary>
        /// if true, displays the failure message.
        /// </summary>
        public bool DisplayFailureMessage { get; set; }

        /// <summary>
        /// if true, displays the cancellation message.
        /// </summary>
        public bool DisplayCancellationMessage { get; set; }

        /// <summary>
        /// if true, displays the success message.
        /// </summary>
        public bool DisplaySuccessMessage { get; set; }

        /// <summary>
        /// Created by ShowDialog only on the no-owner path. The worker sets it once the callback
        /// returns, which releases the waiting caller.
        /// </summary>
        public AutoResetEvent AutoReset { get; set; }

        /// <summary>
        /// Owner, Callback and State stay null here, so a default instance takes the no-owner path
        /// and must have Callback assigned before it runs.
        /// </summary>
        public ProgressDialogInitArgs()
        {
            StartupLocation = WindowStartupLocation.CenterOwner;
            TopMessage = string.Empty;
            BottomMessage = string.Empty;
            FailureMessage = "Action Failed.";
            CancellationMessage = "Action Cancelled.";
            SuccessMessage = "Action Successful";
            SupportsCancellation = false;
            WindowSize = new Size(280.0, 340.0);
            DisplayCancellationMessage = true;
            DisplayFailureMessage = true;
            DisplaySuccessMessage = false;
        }

    }

    public class AsyncProgressDialog
    {
        public static bool ShowDialog(ProgressDialogInitArgs args)
        {
            bool result = false;

            // Without an owner no window is shown: the job runs on a fresh thread and this thread
            // waits for it.
            if (args.Owner == null)
            {
                args.AutoReset = new AutoResetEvent(false);

                Thread t = new Thread(_cb_no_window);
                t.Start(args);

                args.AutoReset.WaitOne();

                // The worker stores the callback's return value in SupportsCancellation, so this
                // reads the job's result, not the original option.
                result = args.SupportsCancellation;
            }
            else
            {
                SelectionMenu amsd = new SelectionMenu();
                amsd.DialogArgs = args;
                result = amsd.ShowDialog().Value;
            }
            
            return result;

        }

        public static void Show(ProgressDialogInitArgs args)
        {

        }

        private static void _cb_no_window(object state)
        {
            ProgressDialogInitArgs args = (ProgressDialogInitArgs)state;
            // The callback gets the caller's State and an update delegate. Its result replaces
            // SupportsCancellation before the event is signalled, so the caller sees it once
            // WaitOne returns.
            args.SupportsCancellation = args.Callback(args.State, new ProgressUIUpdateCallbackDelegate(_test));
            args.AutoReset.Set();
        }

        /// <summary>
        /// Update sink for the windowless path: it discards each message and returns false for
        /// every one.
        /// </summary>
        private static bool _test(string message)
        {
            return false;
        }

        public static bool ShowDialog(Window owner, ProgressCallbackDelegate cb, object state)
        {
            ProgressDialogInitArgs args = new ProgressDialogInitArgs();
            args.Owner = owner;
            args.Callback = new ProgressCallbackDelegate(cb);
            args.State = state;

            return AsyncProgressDialog.ShowDialog(args);
        }

        public static bool ShowDialog(Window owner, ProgressCallbackDelegate cb, ProgressDialogInitArgs args, object state)
        {
            // Only fields that are still null get filled, so values already in args take priority
            // over the separate parameters. A non-null args.Owner means owner is ignored.
            if (args.Owner == null)
                args.Owner = owner;
            if (args.Callback == null)
                args.Callback = new ProgressCallbackDelegate(cb);
            if (args.State == null)
                args.State = state;

            return AsyncProgressDialog.ShowDialog(args);
        }

        public static bool ShowDialog(Window owner, ProgressCallbackDelegate cb)
        {
            // The cast selects the object-state overload, which gives default args with a null
            // State.
            return ShowDialog(owner, cb, (object)null);
        }

        /// <summary>
        /// A literal null state (WindowPopupSearch, UserManager) binds here: it runs with new default args.
        /// </summary>
        public static bool ShowDialog(Window owner, ProgressCallbackDelegate cb, ProgressDialogInitArgs args)
        {
            return ShowDialog(owner, cb, args ?? new ProgressDialogInitArgs(), null);
        }

        public static bool ShowDialog(Window owner, ProgressCallbackDelegate cb,
                                      object state, string top_message, string bottom_message)
        {
            ProgressDialogInitArgs args = new ProgressDialogInitArgs();
            args.Owner = owner;
            args.Callback = new ProgressCallbackDelegate(cb);
            args.State = state;
            args.TopMessage = top_message;
            args.BottomMessage = bottom_message;

            return AsyncProgressDialog.ShowDialog(args);
        }
    }
}
