using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.Utilities
{
    /// <summary>
    /// This is an advanced commandline handler for Windows CLI.
    /// </summary>
    public class Commandline
    {        
        public string Identifier { get; set; }

        public Raw UnModified { get; set; }

        /// <summary>
        /// Returns back a collection of arguments that were entered in the commandline.
        /// key - argument name
        /// value - value entered for the argument
        /// </summary>
        public Dictionary<string, List<string>> Arguments { get; set; }

        public Commandline()
        {
            Arguments = new Dictionary<string,List<string>>();
            UnModified = new Raw();
            Identifier = "/";            

            // The command line is read and parsed as soon as the object is built, so a later
            // change to Identifier only takes effect after ReParse.
            _GetLine();
            _Parse();
        }

        public void ReParse()
        {
            Arguments.Clear();
            _GetLine();
            _Parse();
        }

        private void _GetLine()
        {
            UnModified.Commandline = Environment.CommandLine;
            UnModified.Arguments = Environment.GetCommandLineArgs();            
        }

        /// <summary>
        /// Returns back the first occurance of the first parameter only. If a default value exist
        /// it will return the default value.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public string GetArgument(string arg, string default_value)
        {
            string value = default_value;
                        
            if (Arguments.ContainsKey(arg))
            {
                List<string> list_values = Arguments[arg];

                if (list_values.Count > 0)
                    value = list_values[0];
            }

            return value;
        }

        public int GetArgument(string arg, int default_value)
        {
            // A missing switch, a switch with no values, or a value that is not a number all fall
            // back to default_value.
            string value = GetArgument(arg, default_value.ToString());

            int converted;
            if(!int.TryParse(value, out converted))
                converted = default_value;

            return converted;
        }

        private void _Parse()
        {
            // Index 0 holds the program path, so parsing starts at the first real argument.
            int x = 1;

            if (!string.IsNullOrEmpty(Identifier))
            {
                while (x < UnModified.Arguments.Length)
                {
                    if (UnModified.Arguments[x].StartsWith(Identifier))
                    {
                        // found your parameter
                        List<string> params_list = new List<string>();
                        // Every following argument that does not begin with the identifier becomes
                        // a value of this switch, so "/files a b /x" gives files the values [a,
                        // b].
                        for (int p = x + 1; p < UnModified.Arguments.Length; p++)
                        {
                            if (UnModified.Arguments[p].StartsWith(Identifier) == false)
                            {
                                // this block of code is to allow for this argument to have
                                // multiple values.
                                params_list.Add(_RemoveUnwantedChars(UnModified.Arguments[p]));
                            }
                            else
                                break;
                        }

                        if (!string.IsNullOrEmpty(UnModified.Arguments[x].Substring(Identifier.Length)))
                        {
                            // The first occurrence of a switch wins, and later duplicates are
                            // dropped. The check uses the name before cleanup while the add uses
                            // the cleaned name, so two spellings that clean to the same key would
                            // throw.
                            if(!Arguments.ContainsKey(UnModified.Arguments[x].Substring(Identifier.Length)))
                                Arguments.Add(_RemoveUnwantedChars(UnModified.Arguments[x].Substring(Identifier.Length)), params_list);
                        }
                    }

                    x++;
                }
            }
            else
            {
                // With no identifier, each argument is stored under its position number, starting
                // at "1".
                for (int p = 1; p < UnModified.Arguments.Length; p++)
                {
                    List<string> params_list = new List<string>();
                    params_list.Add(_RemoveUnwantedChars(UnModified.Arguments[p].Trim()));
                    Arguments.Add(p.ToString(), params_list);
                }
            }
        }

        private string _RemoveUnwantedChars(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // These are the control characters carriage return and line feed; the third
                // replace can match nothing once the first two have run.
                value = value.Replace("\r", string.Empty);
                value = value.Replace("\n", string.Empty);
                value = value.Replace("\r\n", string.Empty);
            }
            return value;
        }

        /// <summary>
        /// Encapsulates arguments.
        /// </summary>
        public class Raw
        {
            public string Commandline { get; set; }

            /// <summary>
            /// The arguments entered by the user from the commandline.
            /// </summary>
            public string[] Arguments { get; set; }
        }
    }
}
