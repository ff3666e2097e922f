// Stand-in for the Nini INI configuration library (Nini.Config): an INI file read as a list of configs, one
// a section, through ini-parser-netstandard.
using System.Collections.Generic;
using System.Text;
using IniParser;
using IniParser.Model;

namespace Nini.Config
{
    /// <summary>
    /// One section of an INI file: its name and its keys.
    /// </summary>
    public interface IConfig
    {
        string Name { get; }

        /// <summary>
        /// The value of the key, or default_value when the section has no such key.
        /// </summary>
        string Get(string key, string default_value);
    }

    /// <summary>
    /// The sections of an INI file, in file order.
    /// </summary>
    public class IniConfigSource
    {
        #region Nested Types

        private class IniConfig : IConfig
        {
            private readonly SectionData _section;

            public IniConfig(SectionData section)
            {
                _section = section;
            }

            public string Name
            {
                get { return _section.SectionName; }
            }

            public string Get(string key, string default_value)
            {
                return _section.Keys.ContainsKey(key) ? _section.Keys[key] : default_value;
            }
        }

        #endregion

        #region Properties

        public List<IConfig> Configs { get; private set; }

        #endregion

        #region Constructor

        public IniConfigSource(string file)
        {
            Configs = new List<IConfig>();
            foreach (SectionData section in new FileIniDataParser().ReadFile(file, Encoding.UTF8).Sections)
            {
                Configs.Add(new IniConfig(section));
            }
        }

        #endregion
    }
}
