using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SiteManager;
using ValriRen.Client;
using ValriRen.NVR;
using Xunit;
using Sections = SiteManager.ConfigurationStorage;
using V7Connection = ValriRen.Client.ConnectionInformation;

namespace ValriRen.Tests.SiteManager
{
    /// <summary>
    /// The site list's storage: export and import of v10 lists, the v7 reader and the options.
    /// </summary>
    [Collection("Shared state")]
    public class SiteListTests
    {
        [Fact]
        public void ExportedSiteListImportsBackAsTheSameSites()
        {
            TestStorage.Init();
            List<UniversalConnectionInformation> sites = new List<UniversalConnectionInformation>
            {
                new UniversalConnectionInformation { Sitename = "Depot", Host = "127.0.0.1", Username = "admin", Password = "pw", Port1 = 7000, Port2 = 3010 },
                new UniversalConnectionInformation { Sitename = "Shop", Host = "SG1234", Username = "user", Password = "secret" }
            };
            ApplicationConfigurationStorage<Sections> storage = new ApplicationConfigurationStorage<Sections>();
            storage.Set(Sections.Sites, sites);
            storage.Commit();
            string export_folder = Path.Combine(TestStorage.Root, "export");
            Directory.CreateDirectory(export_folder);
            File.Copy(Path.Combine(storage.GetFolderName(), storage.Filename), Path.Combine(export_folder, "list.sitesv10"), true);

            ValriRen.Utilities.ConfigurationStorage import = new ValriRen.Utilities.ConfigurationStorage();
            import.ApplicationName = "NVRCLIENT";
            import.Filename = "list.sitesv10";
            import.SetFolderName(export_folder);
            import.AutoSave = false;
            import.UseApplicationNameAsSubFolder = false;
            import.Load();
            Assert.True(import.Exists("Sites"));
            List<UniversalConnectionInformation> imported = import.GetPrivate("Sites", new List<UniversalConnectionInformation>());

            Assert.Equal(2, imported.Count);
            for (int i = 0; i < sites.Count; i++)
            {
                Assert.Equal(new object[] { sites[i].Sitename, sites[i].Host, sites[i].Username, sites[i].Password, sites[i].Port1, sites[i].Port2 },
                    new object[] { imported[i].Sitename, imported[i].Host, imported[i].Username, imported[i].Password, imported[i].Port1, imported[i].Port2 });
            }
        }

        [Fact]
        public void V7SiteListGivesNamesAndConnectionsInOrderAndAnotherFileNothing()
        {
            TestStorage.Init();
            string file = Path.Combine(TestStorage.Root, "sites-v7.xml");
            ConfigSerialization written = new ConfigSerialization();
            written.Names.Add("Depot");
            written.Connections.Add(new V7Connection { SerialNumber = "SG1234", User = "admin", Pass = "pw", PortGeneral = 3000, PortTools = 3001 });
            written.Names.Add("Shop");
            written.Connections.Add(new V7Connection { IP = "10.1.2.3", User = "user", Pass = "secret", PortGeneral = 4000, PortTools = 4001 });
            using (FileStream stream = File.Create(file))
            {
                new XmlSerializer(typeof(ConfigSerialization)).Serialize(stream, written);
            }

            ConfigSerialization config = new ConfigSerialization { ConfigurationFilename = file };
            Assert.True(config.GetConfigs());

            Assert.Equal(new object[] { "Depot", "Shop" }, config.Names.ToArray());
            V7Connection depot = (V7Connection)config.Connections[0];
            V7Connection shop = (V7Connection)config.Connections[1];
            Assert.Equal(new object[] { "SG1234", null, "admin", "pw", 3000, 3001 }, new object[] { depot.SerialNumber, depot.IP, depot.User, depot.Pass, depot.PortGeneral, depot.PortTools });
            Assert.Equal(new object[] { null, "10.1.2.3", "user", "secret", 4000, 4001 }, new object[] { shop.SerialNumber, shop.IP, shop.User, shop.Pass, shop.PortGeneral, shop.PortTools });

            File.WriteAllText(file, "[Depot]\r\nMode=s\r\n");
            Assert.False(config.GetConfigs());
            Assert.Empty(config.Names);
        }

        [Fact]
        public void OptionsKeepTheirValuesAndZeroIntervalsComeBackAsDefaults()
        {
            TestStorage.Init();
            ApplicationSettings.Save(new SiteManagerSettings { SiteCheckInterval = 30, NotRecordingOffset = 5, DisplayVersion = true, PromptForMasterLogin = true, MasterUserName = "master", MasterPassword = "pw" });
            SiteManagerSettings loaded = ApplicationSettings.Load();
            Assert.Equal(new object[] { 30, 5, true, true, "master", "pw" },
                new object[] { loaded.SiteCheckInterval, loaded.NotRecordingOffset, loaded.DisplayVersion, loaded.PromptForMasterLogin, loaded.MasterUserName, loaded.MasterPassword });

            ApplicationSettings.Save(new SiteManagerSettings { SiteCheckInterval = 0, NotRecordingOffset = 0 });
            loaded = ApplicationSettings.Load();
            Assert.Equal(60, loaded.SiteCheckInterval);
            Assert.Equal(16, loaded.NotRecordingOffset);
        }
    }
}
