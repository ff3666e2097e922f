/*
 * Tests recipient parsing in EmailSetupParams and a SOAP round trip to a QuickMail service hosted
 * in-process. Each test uses its own port from FreePort and its own temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using QuickMail;
using ValriRen.Tests.WCF;
using ValriRen.WPF.UI;
using ValriRen.WPF.UI.SGQuickMail;
using Xunit;

namespace ValriRen.Tests.WPFUI
{
    // Mono's WCF keeps its HTTP listeners in a table that is not safe for hosts opened at once: the classes that
    // open WCF hosts over HTTP share one collection, so they run one after another.
    [Collection("WCF HTTP hosts")]
    public class MailTests
    {
        [Fact]
        public void RecipientsSplitOnCommasSemicolonsSpacesAndLines()
        {
            // Semicolon-plus-space, comma and newline separators give four addresses. Reading
            // SendToDisplay back shows them one per line.
            EmailSetupParams setup = new EmailSetupParams { SendToDisplay = "a@x; b@y,c@z" + Environment.NewLine + "d@w" };
            Assert.Equal(new[] { "a@x", "b@y", "c@z", "d@w" }, setup.SendTo);
            Assert.Equal(string.Join(Environment.NewLine, "a@x", "b@y", "c@z", "d@w"), setup.SendToDisplay);
        }

        [Fact]
        public void QuickMailProxySendsToTheService()
        {
            int port = WCFHelperTests.FreePort();
            string folder = Path.Combine(Path.GetTempPath(), "QuickMail." + Path.GetRandomFileName());
            QuickMailService service = new QuickMailService(folder);
            ServiceHost host = QuickMail.Program.Open(service, port);
            try
            {
                // The client uses a plain BasicHttpBinding at the /QuickMail path of the port the
                // host was opened on.
                QuickMailSoapClient client = new QuickMailSoapClient(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:" + port + "/QuickMail"));
                client.Send("sgsm8.1.0", "a@x;b@y", "Camera offline", "Camera 3 lost its video.");
                client.Close();

                // Single also asserts that the service recorded exactly one mail. The four fields
                // must arrive unchanged, including the unsplit "a@x;b@y".
                SendRequestBody mail = service.Sent.Single();
                Assert.Equal(new[] { "sgsm8.1.0", "a@x;b@y", "Camera offline", "Camera 3 lost its video." }, new[] { mail.access_code, mail.to_address, mail.subject, mail.body });
            }
            finally
            {
                // The host is closed before the folder is deleted, and both happen even when an
                // assertion fails.
                host.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
