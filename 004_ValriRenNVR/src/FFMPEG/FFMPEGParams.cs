using System.Collections.Generic;
using System.Text;

namespace ValriRen.NVR.FFMPEG
{
    /// <summary>
    /// The arguments of one ffmpeg run: options that go before the input, the input, options that
    /// go before the output, and the output.
    /// </summary>
    public class FFMPEGParams
    {
        #region Properties
        /// <summary>
        /// Options written before the input, in the order added, as " -key value"; an empty value
        /// gives the bare flag.
        /// </summary>
        public Dictionary<string, string> InputModifier { get; private set; }

        /// <summary>
        /// Options written before the output, in the order added, as " -key value"; an empty value
        /// gives the bare flag (e.g. "an").
        /// </summary>
        public Dictionary<string, string> OutputModifier { get; private set; }

        public string InputSource { get; set; }
        public string OutputTarget { get; set; }
        #endregion

        #region Constructor
        public FFMPEGParams()
        {
            InputModifier = new Dictionary<string, string>();
            OutputModifier = new Dictionary<string, string>();
            InputSource = string.Empty;
            OutputTarget = string.Empty;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The command line, starting with a space so callers can put arguments before it. -y
        /// comes first, since callers may hand in an output file that already exists. The input is
        /// written only when InputSource is set (a caller may pass it as the "i" modifier instead).
        /// </summary>
        public string GetCommandLine()
        {
            StringBuilder command_line = new StringBuilder(" -y");
            _AppendModifiers(command_line, InputModifier);
            if (!string.IsNullOrEmpty(InputSource))
                command_line.Append(" -i \"").Append(InputSource).Append("\"");
            _AppendModifiers(command_line, OutputModifier);
            command_line.Append(" \"").Append(OutputTarget).Append("\"");
            return command_line.ToString();
        }
        #endregion

        #region Private Methods
        private static void _AppendModifiers(StringBuilder command_line, Dictionary<string, string> modifiers)
        {
            foreach (KeyValuePair<string, string> modifier in modifiers)
            {
                command_line.Append(" -").Append(modifier.Key);
                if (!string.IsNullOrEmpty(modifier.Value))
                    command_line.Append(" ").Append(modifier.Value);
            }
        }
        #endregion
    }
}
