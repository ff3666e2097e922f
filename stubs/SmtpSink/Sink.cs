// Stand-in for a mail server: a TcpListener on 127.0.0.1 speaking plain SMTP (HELO/EHLO, MAIL, RCPT, DATA,
// RSET, NOOP, QUIT; no TLS, no AUTH) that writes each message it receives as an .eml file to a folder.
// SmtpSink.exe [--port 2525] [--folder DIR]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using ValriRen.Utilities;

namespace SmtpSink
{
    public class Sink
    {
        #region Fields

        private readonly TcpListener _listener;
        private readonly string _folder;
        private int _count;

        #endregion

        #region Constructor

        public Sink(int port, string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Accepts connections on a background thread until Stop.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = _listener.AcceptTcpClient();
                        new Thread(() => _Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // Stop closed the listener.
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void _Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
            using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost SmtpSink");
                StringBuilder envelope = new StringBuilder();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    switch (command)
                    {
                        case "HELO":
                        case "EHLO":
                            writer.WriteLine("250 localhost");
                            break;
                        case "MAIL":
                        case "RCPT":
                            // MAIL and RCPT are accepted in any order, and DATA goes ahead even
                            // with no recipient, where an SMTP server answers 503 to commands out
                            // of sequence.
                            envelope.AppendLine("X-Envelope-" + (command == "MAIL" ? "From: " : "To: ") + line.Substring(line.IndexOf(':') + 1).Trim());
                            writer.WriteLine("250 OK");
                            break;
                        case "DATA":
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            // The envelope is written ahead of the message as X-Envelope-From and
                            // X-Envelope-To lines, which a server delivering the mail would not
                            // add to the message it stores.
                            StringBuilder message = new StringBuilder(envelope.ToString());
                            while ((line = reader.ReadLine()) != null && line != ".")
                            {
                                message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            }
                            File.WriteAllText(Path.Combine(_folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Interlocked.Increment(ref _count) + ".eml"), message.ToString());
                            envelope.Clear();
                            writer.WriteLine("250 OK queued");
                            break;
                        case "RSET":
                            envelope.Clear();
                            writer.WriteLine("250 OK");
                            break;
                        case "NOOP":
                            writer.WriteLine("250 OK");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 Bye");
                            return;
                        default:
                            writer.WriteLine("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        public static int Main(string[] args)
        {
            Commandline options = new Commandline { Identifier = "-" };
            options.ReParse();
            int port = options.GetArgument("-port", 2525);
            string folder = options.GetArgument("-folder", Path.Combine(Path.GetTempPath(), "SmtpSink"));
            Sink sink = new Sink(port, folder);
            sink.Start();
            Console.WriteLine("SMTP sink at 127.0.0.1:" + port + ", mail in " + folder + ". Enter ends it.");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            sink.Stop();
            return 0;
        }

        #endregion
    }
}
