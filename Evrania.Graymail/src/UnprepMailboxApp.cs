/*
 * Unprep-Mailbox command: unpreps the mailboxes listed on the command line.
 */
using System.Collections.Generic;
using Evrania.Command;

namespace Evrania.Graymail
{
    [Command("Unprep-Mailbox", ListOrder = 30, Description = "Unprep Exchange Mailbox for Graymail")]
    class UnprepMailboxApp : UnprepApp<UnprepMailboxArgs>
    {
        public override IEnumerable<string> GetAddresses(UnprepMailboxArgs args, PrepConnector prepper)
        {
            // When Mailboxes is null, the empty array gives a run that touches no mailbox yet
            // still reports Complete!.
            return args.Mailboxes ?? new string[] { };
        }
    }
}
