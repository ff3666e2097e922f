// Stand-in for the QuickMail SOAP mail service: each Send is kept in Sent and written as a text file to the
// mail folder instead of being mailed.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

using ValriRen.WPF.UI.SGQuickMail;

namespace QuickMail
{
    /// <summary>
    /// Keeps and writes each message it is sent.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class QuickMailService : QuickMailSoap
    {
        #region Fields

        private readonly string _mail_folder;
        private readonly List<SendRequestBody> _sent = new List<SendRequestBody>();

        #endregion

        #region Constructor

        public QuickMailService(string mail_folder)
        {
            _mail_folder = mail_folder;
            Directory.CreateDirectory(mail_folder);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The messages received, oldest first.
        /// </summary>
        public List<SendRequestBody> Sent
        {
            get { lock (_sent) { return new List<SendRequestBody>(_sent); } }
        }

        #endregion

        #region Methods

        public SendResponse Send(SendRequest request)
        {
            SendRequestBody mail = request.Body;
            lock (_sent)
            {
                _sent.Add(mail);
                File.WriteAllText(Path.Combine(_mail_folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + _sent.Count + ".txt"),
                    "Access-Code: " + mail.access_code + Environment.NewLine + "To: " + mail.to_address + Environment.NewLine +
                    "Subject: " + mail.subject + Environment.NewLine + Environment.NewLine + mail.body);
            }
            Console.WriteLine("Mail to " + mail.to_address + ": " + mail.subject);
            return new SendResponse(new SendResponseBody());
        }

        #endregion
    }
}
