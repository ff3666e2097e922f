/*
 * Checks the keys a ConnectionInformation builds from site name, host, port and user, how it reads
 * a serial number out of the host, and that a setting committed through
 * ApplicationConfigurationStorage can be read back from the system configuration file. Both tests
 * call TestStorage.Init first and sit in the "Shared state" collection, so xUnit never runs them
 * in parallel with the other tests of that collection.
 */
using System.IO;
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities;
using Xunit;

namespace ValriRen.Tests.Core
{
    [Collection("Shared state")]
    public class ConnectionAndStorageTests
    {
        /// <summary>
        /// The member's name is the section written to the configuration, which the second test
        /// reads back as "CoreStorageTests".
        /// </summary>
        public enum TestSection
        {
            CoreStorageTests
        }

        [Fact]
        public void ConnectionKeysNameSiteHostAndPortOrTheSerialNumberAlone()
        {
            TestStorage.Init();
            ConnectionInformation site = new ConnectionInformation { SiteName = "Shop", Host = "127.0.0.1", Port = 1000, User = new UserInformation { Username = "u", Password = "p" } };
            ConnectionInformation other_port = new ConnectionInformation { Host = "127.0.0.1", Port = 2000 };
            string serial;

            Assert.Equal("Shop:127.0.0.1:1000", site.GetKey());
            // The assertions expect port 1000 to be left out of this key and port 2000 to be kept
            // in the next one.
            Assert.Equal("Shop:127.0.0.1", site.GetKeyNoPortIfDefault());
            Assert.Equal("127.0.0.1:2000", other_port.GetKeyNoPortIfDefault());
            // The user part is username then password appended with no separator: "u" + "p" gives
            // the trailing "up".
            Assert.Equal("Shop:127.0.0.1:1000up", site.GetKeyByUser());
            Assert.False(site.GetSerialNumber(out serial));

            // With a host such as "ABC" the key is expected to be the host alone, and the serial
            // number is the host, or the part before "@" in "ABC@GATEWAY".
            Assert.Equal("ABC", new ConnectionInformation { SiteName = "Shop", Host = "ABC", Port = 1000 }.GetKey());
            Assert.True(new ConnectionInformation { Host = "ABC" }.GetSerialNumber(out serial));
            Assert.Equal("ABC", serial);
            Assert.True(new ConnectionInformation { Host = "ABC@GATEWAY" }.GetSerialNumber(out serial));
            Assert.Equal("ABC", serial);
        }

        [Fact]
        public void ACommittedSettingIsInTheSystemConfigFile()
        {
            TestStorage.Init();
            // Set and Commit go through two separate instances, so the test expects the pending
            // value to be held in state shared between them.
            new ApplicationConfigurationStorage<TestSection>().Set(TestSection.CoreStorageTests, "Layout", "2x2");

            new ApplicationConfigurationStorage<TestSection>().Commit();

            ConfigurationStorage file = new ConfigurationStorage { AllUsers = true, Filename = "application.cfg", ApplicationName = "ApplicationConfiguration" };
            file.SetFolderName(new Constants().APPLICATION.FOLDERS.SYSTEM_CONFIG_FOLDER);
            Assert.True(file.Load(), file.ErrorMessage);
            BasicPropertyBag section = file.GetPrivate<BasicPropertyBag>("CoreStorageTests", null);
            // Set as "Layout" but read as "layout", so the test expects the name's case not to
            // matter on reading.
            Assert.Equal("2x2", section.Get<string>("layout", null));
        }
    }
}
