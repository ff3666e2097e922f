using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SiteManager;
using ValriRen.Client;
using ValriRen.NVR;
using Xunit;
using V7Connection = ValriRen.Client.ConnectionInformation;

namespace ValriRen.Tests.SiteManager
{
    /// <summary>
    /// The site list's storage: the v7 reader and the options.
    /// </summary>
    [Collection("Shared state")]
    public class SiteListTests
    {
        [Fact]
        public void V7SiteListGivesNamesAndConnectionsInOrderAndAnotherFileNothing()
        {
            TestStorage.Init();
            string file = Path.Combine(TestStorage.Root, "sites-v7.xml");
            ConfigSerialization written = new ConfigSerialization();
            written.Names.Add("Depot");
            // The first site has only a serial number and the second only an address; the
            // read-back shows the other field stays null.
            written.Connections.Add(new V7Connection { SerialNumber = "SG1234", User = "admin", Pass = "pw", PortGeneral = 3000, PortTools = 3001 });
            written.Names.Add("Shop");
            written.Connections.Add(new V7Connection { IP = "10.1.2.3", User = "user", Pass = "secret", PortGeneral = 4000, PortTools = 4001 });
            using (FileStream stream = File.Create(file))
            {
                // Written with XmlSerializer, the format GetConfigs reads back.
                new XmlSerializer(typeof(ConfigSerialization)).Serialize(stream, written);
            }

            ConfigSerialization config = new ConfigSerialization { ConfigurationFilename = file };
            Assert.True(config.GetConfigs());

            Assert.Equal(new object[] { "Depot", "Shop" }, config.Names.ToArray());
            V7Connection depot = (V7Connection)config.Connections[0];
            V7Connection shop = (V7Connection)config.Connections[1];
            // The fields are compared as one array, so a mismatch shows every value at once.
            Assert.Equal(new object[] { "SG1234", null, "admin", "pw", 3000, 3001 }, new object[] { depot.SerialNumber, depot.IP, depot.User, depot.Pass, depot.PortGeneral, depot.PortTools });
            Assert.Equal(new object[] { null, "10.1.2.3", "user", "secret", 4000, 4001 }, new object[] { shop.SerialNumber, shop.IP, shop.User, shop.Pass, shop.PortGeneral, shop.PortTools });

            // INI-style text is not a v7 list: GetConfigs returns false and clears the names it
            // read before.
            File.WriteAllText(file, "[Depot]\r\nMode=s\r\n");
            Assert.False(config.GetConfigs());
            Assert.Empty(config.Names);
        }

        [Fact]
        public void OptionsKeepTheirValuesAndZeroIntervalsComeBackAsDefaults()
        {
            TestStorage.Init();
            // Settings land in the per-user folder that TestStorage points at.
            ApplicationSettings.Save(new SiteManagerSettings { SiteCheckInterval = 30, NotRecordingOffset = 5, DisplayVersion = true, PromptForMasterLogin = true, MasterUserName = "master", MasterPassword = "pw" });
            SiteManagerSettings loaded = ApplicationSettings.Load();
            Assert.Equal(new object[] { 30, 5, true, true, "master", "pw" },
                new object[] { loaded.SiteCheckInterval, loaded.NotRecordingOffset, loaded.DisplayVersion, loaded.PromptForMasterLogin, loaded.MasterUserName, loaded.MasterPassword });

            // Zero intervals are not kept; Load gives back the defaults 60 and 16.
            ApplicationSettings.Save(new SiteManagerSettings { SiteCheckInterval = 0, NotRecordingOffset = 0 });
            loaded = ApplicationSettings.Load();
            Assert.Equal(60, loaded.SiteCheckInterval);
            Assert.Equal(16, loaded.NotRecordingOffset);
        }
    }
}
