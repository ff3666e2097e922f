/*
 * Holds email sending settings with defaults of port 25, no SSL and a fixed sender. Recipients are
 * stored as a list and read or written as text through SendToDisplay.
 */
using System;
using System.Collections.Generic;

namespace ValriRen.WPF.UI
{
    [Serializable]
    public class EmailSetupParams
    {        
        public List<string> SendTo { get; set; }
        /// <summary>
        /// The getter joins recipients with newlines. The setter splits on comma, semicolon,
        /// newline and space, so "a@x, b@y;c@z" gives three entries.
        /// </summary>
        public string SendToDisplay
        {
            get
            {
                return _GetSentTo();
            }
            set
            {
                _SetSendTo(value);
            }
        }
        public string From { get; set; }        
        public string EmailServerHost { get; set; }
        public int EmailServerPort { get; set; }
        public bool SecureSSL { get; set; }
        public string SecureUsername { get; set; }
        public string SecurePassword { get; set; }
        public string Body { get; set; }
        public string Subject { get; set; }
        public bool CustomEmail { get; set; }

        public EmailSetupParams()
        {
            SendTo = new List<string>();
            SecureSSL = false;
            EmailServerPort = 25;
            From = "dvr@recorder-vendor.example";
            Body = "NOT SET";
            CustomEmail = false;
        }

        private string _GetSentTo()
        {
            string send_to = string.Empty;
            foreach (string address in SendTo)
            {
                // The separator goes only between entries, so there is no trailing newline.
                if (!string.IsNullOrEmpty(send_to))
                    send_to += Environment.NewLine;
                send_to += address;
            }
            return send_to;
        }

        private void _SetSendTo(string sendto)
        {
            // Each set replaces the whole list; null or empty input leaves it empty.
            SendTo = new List<string>();
            if (!string.IsNullOrEmpty(sendto))
            {
                string[] delimiter = { ",", ";", Environment.NewLine, " " };
                string[] parms = sendto.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);                
                SendTo.AddRange(parms);
            }
        }
    }
}
