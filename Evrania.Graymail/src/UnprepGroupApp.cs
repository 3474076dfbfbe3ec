/*
 * Unprep-Group command. It expands an Exchange group into member mailbox addresses through the
 * connected service.
 */
using System.Collections.Generic;
using System.Linq;
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;

namespace Evrania.Graymail
{
    [Command("Unprep-Group", ListOrder = 31, Description = "Unprep Mailboxes in an Exchange Group")]
    class UnprepGroupApp : UnprepApp<UnprepGroupArgs>
    {
        public override IEnumerable<string> GetAddresses(UnprepGroupArgs args, PrepConnector prepper)
        {
            Cmd.WriteFixed(50, "Resolving Group {0}...", args.Group);
            var resolver = new DistributionListResolver(prepper.Service);
            // Select is deferred, so the projection to addresses runs only when the caller's loop
            // iterates, after Done! is printed.
            var addresses = resolver.GetMailboxes(args.Group).Select(m => m.Address);
            Cmd.Write("Done!").Break();

            return addresses;
        }
    }
}
