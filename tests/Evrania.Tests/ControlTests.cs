/*
 * Checks the '--' control switches through Home.Run: saving, listing, viewing, loading and
 * deleting argument sets; quiet and timed output; strict checking; and echo of parsed values. A
 * last fact covers CommandConsole.ReadLine<T>. The class is in the Console collection because that
 * fact redirects Console.In and Console.Out.
 */
using Evrania.Command;
using Xunit;

namespace Evrania.Tests
{
    [Collection(nameof(Console))]
    public class ControlTests
    {
        [Fact]
        public void ArgumentSets_SaveListViewLoadDelete()
        {
            var home = new Home();
            // --save takes 'name:description', and the text after the colon is what --list shows.
            Assert.Contains("saved as 'carolset'", home.Run("Prep-Mailbox", "-m", "carol@localhost", "-p", "High", "--save", "carolset:Carol only").Output);
            Assert.Contains("carolset                             Carol only", home.Run("--list").Output);
            var view = home.Run("--view", "carolset").Output;
            Assert.Contains("     Prep-Mailbox", view);
            Assert.Contains("     -m carol@localhost", view);

            // --load replays the saved arguments, and --echo prints their long names with values;
            // the command list is not shown.
            var load = home.Run("--load", "carolset", "--echo");
            Assert.Contains("-mailboxes                           carol@localhost", load.Output);
            Assert.Contains("-priority                            High", load.Output);
            Assert.DoesNotContain("COMMANDS:", load.Output);

            Assert.Contains("'carolset' has been deleted", home.Run("--delete", "carolset").Output);
            // After deletion --load reports that the set is missing, and --view fails with a
            // processing error.
            Assert.Contains("could not find the argset specified", home.Run("--load", "carolset").Output);
            Assert.Contains("ERROR IN PROCESSING!", home.Run("--view", "carolset").Output);
        }

        [Fact]
        public void QuietAndTimed()
        {
            var home = new Home();
            var quiet = home.Run("List-Processed", "--quiet");
            // --quiet drops the banner and support lines but keeps the command's own output.
            Assert.DoesNotContain("Evrania Graymail Mailbox Prep Tool", quiet.Output);
            Assert.DoesNotContain("Evrania Support", quiet.Output);
            Assert.Contains("No mailboxes are known to be processed", quiet.Output);

            var plain = home.Run("List-Processed", "--timed");
            Assert.StartsWith("Evrania Graymail Mailbox Prep Tool [v1.0.0.0]", plain.Output);
            Assert.Contains("Evrania Support", plain.Output);
            Assert.Matches(@"\[timer starting at .+\]", plain.Output);
            // --timed adds start and stop lines, the stop line giving the total as hh:mm:ss.
            Assert.Matches(@"\[timer stopped at .+ : total time is \d\d:\d\d:\d\d", plain.Output);
        }

        [Fact]
        public void Strict_RefusesUnknownAndRepeatedSwitches()
        {
            var home = new Home();
            var unknown = home.Run("Prep-Mailbox", "-m", "a@x.com", "-zz", "--strict");
            Assert.NotEqual(0, unknown.Code);
            Assert.Contains("unrecognised argument: -zz", unknown.Output);
            var repeated = home.Run("Prep-Mailbox", "-m", "a@x.com", "-m", "b@y.com", "--strict");
            Assert.NotEqual(0, repeated.Code);
            Assert.Contains("duplicate argument values: -m", repeated.Output);
            // Without --strict an unknown switch is accepted and no argument error is printed.
            Assert.DoesNotContain("ERROR IN ARGUMENTS", home.Run("Prep-Mailbox", "-m", "a@x.com", "-zz").Output);
        }

        [Fact]
        public void Echo_ShowsTheArgumentValues()
        {
            var result = new Home().Run("Prep-Mailbox", "-m", "a@x.com,b@y.com", "-f", "Bulk", "-u", "--echo");
            Assert.Contains("ARGUMENT VALUES:", result.Output);
            // The comma-split mailboxes are echoed joined by ', ', and a bare -u shows as True.
            Assert.Contains("-mailboxes                           a@x.com, b@y.com", result.Output);
            Assert.Contains("-folder                              Bulk", result.Output);
            Assert.Contains("-unread                              True", result.Output);
        }

        [Fact]
        public void ReadLineOfT_ReadsAndConvertsTheTypedValue()
        {
            var output = new StringWriter();
            var (oldIn, oldOut) = (Console.In, Console.Out);
            try
            {
                Console.SetIn(new StringReader("42\n"));
                Console.SetOut(output);
                // ReadLine<int> writes the prompt plus a space, reads one line and converts '42'
                // to 42.
                Assert.Equal(42, new CommandConsole().ReadLine<int>("Count:"));
            }
            finally
            {
                // Both streams are restored in finally so later facts see the real console.
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            Assert.Equal("Count: ", output.ToString());
        }
    }
}
