/*
 * Checks the help screens printed by Home.Run at 80 columns. These are the command list with no
 * arguments, per-command help with '-?', and control-argument help with '--?'. Each expects exit
 * code 0 and no 'ERROR' text.
 */
using Xunit;

namespace Evrania.Tests
{
    /// <summary>The help screens at 80 columns (TERM=xterm, output read from the process).</summary>
    public class HelpTests
    {
        [Fact]
        public void CommandList_ShowsVisibleCommandsInOrder_ThenMainHelp()
        {
            var result = new Home().Run();
            Assert.Equal(0, result.Code);
            Assert.DoesNotContain("ERROR", result.Output);
            string[] order = { "Connect", "Disconnect", "Prep-Mailbox", "Prep-Group", "Prep-File", "List-Processed", "Clear-Processed", "Unprep-Mailbox", "Unprep-Group", "Unprep-File" };
            // Each command is searched for, three spaces in and followed by a space, starting from
            // the previous match. A command that is missing or out of order fails, since IndexOf
            // returns -1 or an earlier index.
            int last = result.Output.IndexOf("COMMANDS:");
            foreach (var command in order)
            {
                int at = result.Output.IndexOf("   " + command + " ", last);
                Assert.True(at > last, command + " is out of order");
                last = at;
            }
            // These commands exist, as PrepTests runs them, but are left out of the listing.
            Assert.DoesNotContain("List-Group", result.Output);
            Assert.DoesNotContain("Debug-Mailbox", result.Output);
            // The main help text must come after the last listed command.
            Assert.True(result.Output.IndexOf("prepares Exchange mailboxes for graymail") > last);
        }

        [Fact]
        public void CommandHelp_ShowsArgumentsThenTheHelpFile()
        {
            var connect = new Home().Run("Connect", "-?");
            Assert.Equal(0, connect.Code);
            Assert.Contains("> Evrania.Graymail [Connect] (arguments)", connect.Output);
            Assert.Contains(" -u | -user <Username>", connect.Output);
            Assert.Contains("[-ews <EWS Host>]", connect.Output);
            Assert.Contains("Evrania.Graymail Connect -u admin@example.com", connect.Output);

            foreach (var command in new[] { "Disconnect", "Prep-Mailbox", "Prep-Group", "Prep-File" })
            {
                var result = new Home().Run(command, "-?");
                Assert.DoesNotContain("ERROR", result.Output);
                Assert.Contains("ARGUMENTS:", result.Output);
                // Searching only after 'ARGUMENTS:' makes the command name count only in the part
                // that follows that heading.
                Assert.Contains(command + " ", result.Output.Substring(result.Output.IndexOf("ARGUMENTS:")));
            }
            // Columns are padded to fixed widths, so the exact spacing is checked along with the
            // default.
            Assert.Contains("[-p | -priority <Rule Priority>]     Relative Rule Priority in Mailbox       (default: Normal)", new Home().Run("Prep-Mailbox", "-?").Output);
        }

        [Fact]
        public void ControlHelp_ShowsTheControlArguments()
        {
            var result = new Home().Run("--?");
            Assert.Equal(0, result.Code);
            Assert.DoesNotContain("ERROR", result.Output);
            Assert.Contains("CONTROL-ARGUMENTS:", result.Output);
            Assert.Contains("[--quiet [<true | false>]]           supress descriptors", result.Output);
            Assert.Contains("[--save <set name [:description]>]", result.Output);
        }
    }
}
