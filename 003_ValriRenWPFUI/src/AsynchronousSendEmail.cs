/*
 * Sends an email while a modal progress splash is shown. The setup's CustomEmail flag chooses
 * between a directly built SMTP message and a QuickMail SOAP client. SendMail wraps the setup in a
 * private state object and hands it to a ProgressSplash, with _DoSendMail as the work callback.
 * _DoSendMail reports a status text through the splash's UI update callback and returns whether
 * sending succeeded.
 */
using System;
using System.Windows;
using System.Net;
using System.Net.Mail;
using System.IO.Ports;
using System.Windows.Threading;

using ValriRen.WPF.UI.SGQuickMail;


namespace ValriRen.WPF.UI
{
    public class AsynchronousSendEmail
    {
        /// <summary>
        /// The splash's dialog result is cast to bool and returned as the outcome of the send.
        /// </summary>
        public bool SendMail(Window MainWindow, EmailSetupParams email_setup)
        {
            AsynchronousSendEmailStateinfo stateinfo = new AsynchronousSendEmailStateinfo();
            stateinfo.EmailSetup = email_setup;
            ProgressSplash.ProgressSplashInitArgs progress_init = new ProgressSplash.ProgressSplashInitArgs(MainWindow, WindowStartupLocation.CenterOwner, "[Email] Please Wait...", "Sending...");
            ProgressSplash progress = new ProgressSplash();
            progress.DisplayFailure = false;
            progress.Callback = new ProgressSplash.ProgressSplashCallback(new ProgressSplash.ProgressCallbackDelegate(this._DoSendMail), stateinfo, progress_init);
            return (bool)(progress.ShowDialog());
        }
        /// <summary>
        /// Starts with a false result and a missing-parameter text, so a null EmailSetup skips
        /// sending and reports that text. Any exception from either path replaces the text with its
        /// message and leaves the result false.
        /// </summary>
        private bool _DoSendMail(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool result = false;
            string return_text = "FATAL ERROR: 00012, Required Paramater Not Set.";

            AsynchronousSendEmailStateinfo s = (AsynchronousSendEmailStateinfo)state;

            if (s.EmailSetup != null)
            {
                try
                {
                    if (s.EmailSetup.CustomEmail == true)
                    {
                        //Custom Email
                        MailMessage mm_send = new MailMessage();

                        foreach (string email in s.EmailSetup.SendTo)
                        {
                            mm_send.To.Add(email);
                        }

                        mm_send.From = new MailAddress(s.EmailSetup.From);

                        mm_send.Subject = s.EmailSetup.Subject;
                        mm_send.IsBodyHtml = true;
                        mm_send.Body = s.EmailSetup.Body;

                        SmtpClient test = new SmtpClient();
                        // Host, port, SSL and credentials are set only when SecureSSL is true;
                        // otherwise the client keeps the parameterless constructor's defaults.
                        if (s.EmailSetup.SecureSSL == true)
                        {
                            test.Host = s.EmailSetup.EmailServerHost;
                            test.Port = (int)s.EmailSetup.EmailServerPort;
                            test.EnableSsl = true;
                            test.Credentials = new NetworkCredential(s.EmailSetup.SecureUsername, s.EmailSetup.SecurePassword);
                        }

                        test.Send(mm_send);

                    }
                    else
                    {
                        QuickMailSoapClient quickclient = new QuickMailSoapClient();
                        string sendto = string.Empty;
                        // Joins the recipients with semicolons, so "a@x" and "b@y" become
                        // "a@x;b@y". The separator is added only once sendto is non-empty, so the
                        // string never starts with one.
                        foreach (string email in s.EmailSetup.SendTo)
                        {
                            if (string.IsNullOrEmpty(sendto) == false) { sendto += ";"; }
                            sendto += email;
                        }
                        quickclient.Send("sgsm8.1.0", sendto, s.EmailSetup.Subject, s.EmailSetup.Body);

                    }
                    
                    return_text = "Email Sent Successfully.";
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    return_text = ex.Message;
                }
            }
           
            // BeginInvoke posts the status text without waiting for the callback to run, so the
            // result is returned straight away.
            async_cb.BeginInvoke(return_text, null, null);
            return result;
        }

        /// <summary>
        /// Carries the setup through the untyped state parameter of the splash callback.
        /// </summary>
        private class AsynchronousSendEmailStateinfo
        {
            private EmailSetupParams _email_setup;
            public EmailSetupParams EmailSetup
            {
                get { return _email_setup; }
                set { _email_setup = value; }
            }
        }
        
    }
}
