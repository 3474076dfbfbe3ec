/*
 * Drives the prep, unprep and listing commands through Home against the shared StandIn server,
 * then reads back what the server logged. Most facts take server.Mark before a run and search
 * server.Since(mark) afterwards, so only that run's lines count. Connected yields a Home already
 * signed in as a given account. Summaries are read from files that home.File locates.
 */
using Xunit;

namespace Evrania.Tests
{
    /// <summary>
    /// The Prep, Unprep and List commands against the stand-in. Each test uses its own folder and rule
    /// names, since the stand-in's mailboxes are shared.
    /// </summary>
    [Collection("stand-in")]
    public class PrepTests
    {
        readonly StandIn server;

        public PrepTests(StandIn server) { this.server = server; }

        /// <summary>
        /// Returns a new Home that server.Connect has signed in with the given credentials, so
        /// later Run calls act as that account.
        /// </summary>
        Home Connected(string user = "alice@localhost", string pass = "Alice-Pass-1")
        {
            var home = new Home();
            server.Connect(home, user, pass);
            return home;
        }

        [Fact]
        public void PrepMailbox_PrepsEach_WritesTheSummary_IgnoresProcessed_ForceRepeats_Notifies()
        {
            var home = Connected();
            int mark = server.Mark;
            // -s names the summary file, and -n sends a notice from the signed-in account to the
            // given address.
            var result = home.Run("Prep-Mailbox", "-m", "bob@localhost,carol@localhost", "-f", "Bulk1", "-r", "Rule1", "-s", "sum.html", "-n", "audit@example.com");
            Assert.Equal(0, result.Code);
            string lines = server.Since(mark);
            Assert.Contains("[bob@localhost] folder made: Inbox/Bulk1", lines);
            Assert.Contains("[carol@localhost] rule made: Rule1 -> folder Inbox/Bulk1", lines);
            Assert.Contains("[alice@localhost] message sent: from alice@localhost to audit@example.com", lines);
            string summary = File.ReadAllText(home.File("sum.html"));
            Assert.Contains("Processed: 2, Prepped: 2, Skipped: 0, Failed: 0", summary);
            Assert.Contains("<td>bob@localhost</td><td>Success</td>", summary);
            Assert.Contains("<td>carol@localhost</td><td>Success</td>", summary);

            // This run has no -s, so the summary asserted on below is MailboxPrepSummary.html.
            var again = home.Run("Prep-Mailbox", "-m", "bob@localhost,carol@localhost", "-f", "Bulk1", "-r", "Rule1");
            Assert.Contains("...of which 2 have already been processed", again.Output);
            Assert.Contains("Ignoring bob@localhost...", again.Output);
            Assert.Contains("Mailbox has already been processed", File.ReadAllText(home.File("MailboxPrepSummary.html")));

            mark = server.Mark;
            // -force preps a processed mailbox again: the existing rule is deleted, then made
            // anew.
            var forced = home.Run("Prep-Mailbox", "-m", "bob@localhost", "-f", "Bulk1", "-r", "Rule1", "-force");
            Assert.Contains("Prepping bob@localhost...", forced.Output);
            Assert.Contains("[bob@localhost] rule deleted: Rule1", server.Since(mark));
            Assert.Contains("[bob@localhost] rule made: Rule1", server.Since(mark));
        }

        [Fact]
        public void PrepMailbox_RecordsFailuresWithTheServersMessage()
        {
            var home = Connected();
            home.Run("Prep-Mailbox", "-m", "nobody@localhost", "-r", "Rule2");
            string summary = File.ReadAllText(home.File("MailboxPrepSummary.html"));
            // The summary row carries the server's message word for word in its last cell.
            Assert.Contains("<td>nobody@localhost</td><td>Failed</td><td>false</td><td>No mailbox is known for nobody@localhost.</td>", summary);

            // Run as an account without rights over the target, the failure records the server's
            // permission message and counts 1 failed.
            var bob = Connected("bob@localhost", "Bob-Pass-1");
            bob.Run("Prep-Mailbox", "-m", "carol@localhost", "-r", "Rule2");
            summary = File.ReadAllText(bob.File("MailboxPrepSummary.html"));
            Assert.Contains("<td>carol@localhost</td><td>Failed</td><td>false</td><td>The account bob@localhost does not have permission to act for carol@localhost.</td>", summary);
            Assert.Contains("Failed: 1", summary);
        }

        [Fact]
        public void PrepMailbox_OptionsReachTheFolderAndRule()
        {
            var home = Connected();
            int mark = server.Mark;
            // -l Root puts the folder under MsgFolderRoot instead of Inbox, and -p High maps to
            // priority 1. Passing -u and -c turns mark-as-read and stop-processing off; the next
            // run, without them, shows both true and -p Low as priority 100.
            home.Run("Prep-Mailbox", "-m", "dave@localhost", "-f", "Bulk3", "-r", "Rule3", "-l", "Root", "-p", "High", "-u", "-c");
            string lines = server.Since(mark);
            Assert.Contains("[dave@localhost] folder made: MsgFolderRoot/Bulk3", lines);
            Assert.Contains("rule made: Rule3 -> folder MsgFolderRoot/Bulk3, priority 1, mark-as-read false, stop-processing false", lines);

            mark = server.Mark;
            home.Run("Prep-Mailbox", "-m", "erin@localhost", "-f", "Bulk3", "-r", "Rule3", "-p", "Low");
            Assert.Contains("rule made: Rule3 -> folder Inbox/Bulk3, priority 100, mark-as-read true, stop-processing true", server.Since(mark));
        }

        [Fact]
        public void PrepGroup_PrepsNestedMembers_AndRefusesANonGroup()
        {
            var home = Connected();
            int mark = server.Mark;
            var result = home.Run("Prep-Group", "-g", "staff@localhost", "-f", "Bulk4", "-r", "Rule4");
            // Three mailboxes are found, reached through nested membership.
            Assert.Contains("Found 3 Mailboxes to Prep", result.Output);
            string lines = server.Since(mark);
            foreach (var member in new[] { "carol", "dave", "erin" })
                Assert.Contains($"[{member}@localhost] rule made: Rule4", lines);

            // An address that is a mailbox, not a group, fails with a nonzero code.
            var wrong = home.Run("Prep-Group", "-g", "bob@localhost");
            Assert.NotEqual(0, wrong.Code);
            Assert.Contains("bob@localhost does not contain a valid group", wrong.Output);

            // Two groups that hold each other: each member once, and the expansion ends.
            string data = home.File("ring.json");
            // The edited copy is served by a separate StandIn on a free port, so the shared
            // server's data stays as it was; the expansion must still find exactly 3 mailboxes.
            File.WriteAllText(data, File.ReadAllText(Path.Combine(Paths.Root, "stubs/ExchangeServer/mailboxes.json"))
                .Replace("\"erin@localhost\" ]", "\"erin@localhost\", \"staff@localhost\" ]"));
            using var ring = new StandIn(StandIn.FreePort(), data);
            var ringHome = new Home();
            ring.Connect(ringHome, "alice@localhost", "Alice-Pass-1");
            Assert.Contains("Found 3 Mailboxes to Prep", ringHome.Run("Prep-Group", "-g", "staff@localhost", "-r", "Rule4").Output);
        }

        [Fact]
        public void PrepFile_SkipsBlanksAndComments_AndNeedsTheFile()
        {
            var home = Connected();
            // Of the lines, the '#' ones, the empty one and the whitespace-only one are skipped,
            // leaving two addresses; the commented-out address never reaches the output.
            File.WriteAllText(home.File("list.txt"), "# mailboxes\nbob@localhost\n\n   \n# carol@localhost\nerin@localhost\n");
            int mark = server.Mark;
            var result = home.Run("Prep-File", "-i", "list.txt", "-f", "Bulk5", "-r", "Rule5");
            Assert.Contains("Found 2 Mailboxes to Prep", result.Output);
            Assert.Contains("[erin@localhost] rule made: Rule5", server.Since(mark));
            Assert.DoesNotContain("carol@localhost", result.Output);

            var missing = home.Run("Prep-File", "-i", "none.txt");
            Assert.NotEqual(0, missing.Code);
            Assert.Contains("ERROR IN ARGUMENTS:", missing.Output);
            // The missing -input file fails the argument checks, and the path is echoed as given.
            Assert.Contains("-input requires that the file 'none.txt' exists", missing.Output);
        }

        [Fact]
        public void ListProcessed_ShowsThePrepped_ClearProcessedEmptiesIt()
        {
            var home = Connected();
            home.Run("Prep-Mailbox", "-m", "carol@localhost", "-f", "Bulk6", "-r", "Rule6");
            var list = home.Run("List-Processed");
            Assert.Contains("1 mailboxes known to be processed", list.Output);
            Assert.Contains("> carol@localhost", list.Output);
            // Clear-Processed succeeds, and the listing afterwards is empty.
            Assert.Equal(0, home.Run("Clear-Processed").Code);
            Assert.Contains("No mailboxes are known to be processed", home.Run("List-Processed").Output);
        }

        [Fact]
        public void Unprep_RemovesRuleAndFolder_ByMailboxGroupAndFile()
        {
            var home = Connected();
            File.WriteAllText(home.File("list.txt"), "bob@localhost\n");
            // Mailboxes are prepped by group and by direct list first, so each unprep command
            // below has work to undo.
            home.Run("Prep-Group", "-g", "sales@localhost", "-f", "Bulk7", "-r", "Rule7");
            home.Run("Prep-Mailbox", "-m", "bob@localhost,carol@localhost", "-f", "Bulk7", "-r", "Rule7");

            int mark = server.Mark;
            home.Run("Unprep-Group", "-g", "sales@localhost", "-f", "Bulk7", "-r", "Rule7");
            home.Run("Unprep-Mailbox", "-m", "carol@localhost", "-f", "Bulk7", "-r", "Rule7");
            home.Run("Unprep-File", "-i", "list.txt", "-f", "Bulk7", "-r", "Rule7");
            string lines = server.Since(mark);
            // Every mailbox, whether reached by group, mailbox or file, must have both its rule
            // and its folder deleted.
            foreach (var member in new[] { "dave", "erin", "carol", "bob" })
            {
                Assert.Contains($"[{member}@localhost] rule deleted: Rule7", lines);
                Assert.Contains($"[{member}@localhost] folder deleted: Inbox/Bulk7", lines);
            }

            mark = server.Mark;
            // -force keeps the run from being skipped as already processed, and a new folder being
            // made shows the old one was really removed.
            home.Run("Prep-Mailbox", "-m", "carol@localhost", "-f", "Bulk7", "-r", "Rule7", "-force");
            Assert.Contains("[carol@localhost] folder made: Inbox/Bulk7", server.Since(mark));
        }

        [Fact]
        public void ListGroup_ShowsEachMembersAddressAndName()
        {
            var result = Connected().Run("List-Group", "-g", "staff@localhost");
            // Each group member is listed as its address and display name.
            Assert.Contains("Found 3 entities in group", result.Output);
            Assert.Contains("carol@localhost, Carol Clark", result.Output);
            Assert.Contains("erin@localhost, Erin Ellis", result.Output);
        }

        [Fact]
        public void DebugMailbox_PrintsTheMessageAndStackTrace()
        {
            // Prep-Mailbox puts such a failure only in the summary; Debug-Mailbox prints the
            // message and a stack trace and returns a nonzero code.
            var result = Connected().Run("Debug-Mailbox", "-m", "nobody@localhost", "-r", "Rule9");
            Assert.NotEqual(0, result.Code);
            Assert.Contains("No mailbox is known for nobody@localhost.", result.Output);
            Assert.Contains("at Evrania.Graymail.PrepConnector.PrepMailbox", result.Output);
        }
    }
}
