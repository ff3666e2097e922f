using System;
using System.Linq;
using System.Reflection;
using ValriRen.Utilities;
using Xunit;

namespace ValriRen.Tests.Utilities
{
    /// <summary>
    /// Commandline reads the process's own arguments, so these tests parse the test host's command line
    /// (vstest starts it as "testhost --port N --endpoint … --role client …").
    /// </summary>
    public class CommandlineTests
    {
        [Fact]
        public void ASwitchCollectsTheValuesThatFollowIt()
        {
            string[] args = Environment.GetCommandLineArgs();
            int index = Array.IndexOf(args, "--port");
            Assert.True(index > 0 && index + 1 < args.Length, "the test host has a --port argument");

            Commandline commandline = new Commandline();
            commandline.Identifier = "-";
            commandline.ReParse();

            Assert.Equal(args[index + 1], commandline.GetArgument("-port", "none"));
            Assert.Equal(int.Parse(args[index + 1]), commandline.GetArgument("-port", -1));
            Assert.Equal(args.Skip(index + 1).TakeWhile(a => !a.StartsWith("-")), commandline.Arguments["-port"]);
        }

        [Fact]
        public void GetArgumentFallsBackForAMissingSwitchAndForANonNumber()
        {
            string[] args = Environment.GetCommandLineArgs();
            int index = Array.IndexOf(args, "--role");
            Assert.True(index > 0 && index + 1 < args.Length, "the test host has a --role argument");

            Commandline commandline = new Commandline();
            commandline.Identifier = "-";
            commandline.ReParse();

            Assert.Equal(7, commandline.GetArgument("-no-such-switch", 7));
            Assert.Equal("fallback", commandline.GetArgument("-no-such-switch", "fallback"));
            Assert.Equal(7, commandline.GetArgument("-role", 7));
        }

        /// <summary>
        /// The host's own arguments hold no Windows path, so this parse runs on arguments set by hand.
        /// </summary>
        [Fact]
        public void AWindowsPathKeepsItsBackslashesBeforeNAndR()
        {
            Commandline commandline = new Commandline();
            commandline.Arguments.Clear();
            commandline.UnModified.Arguments = new[] { "program", "/file", @"C:\videos\new\rooms\clip.dat" };
            typeof(Commandline).GetMethod("_Parse", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(commandline, null);

            Assert.Equal(@"C:\videos\new\rooms\clip.dat", commandline.GetArgument("file", string.Empty));
        }
    }
}
