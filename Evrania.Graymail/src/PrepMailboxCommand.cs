/*
 * Prep command for mailboxes given on the command line as a comma-separated list. Both methods
 * treat a missing option as an empty list, so the run then finds no mailboxes.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;
using System.Collections.Generic;
using System.Linq;

namespace Evrania.Graymail
{
    [CommandAttribute( "Prep-Mailbox",
        ListOrder = 10,
        HelpFile = "Evrania.Graymail.Help.PrepMailbox.help",
        Description = "Prep Exchange Mailbox for Graymail" )]
    class PrepMailboxApp : PrepApp<PrepMailboxArgs>
    {
        public override IEnumerable<string> GetAddresses( PrepMailboxArgs args, PrepConnector prepper )
        {
            return args.Mailboxes ?? new string[]{};
        }

        public override string GetInput( PrepMailboxArgs args )
        {
            var mailboxes = args.Mailboxes ?? new string[]{};

            // With no mailboxes this returns null, with one it returns that address, and with two
            // or more a fixed label pointing to the per-mailbox results.
            if( mailboxes.Count() <= 1 )
            {
                return mailboxes.FirstOrDefault();
            }
            else
            {
                return "Specified Mailboxes (see below)";
            }
        }
    }

    class PrepMailboxArgs : PrepArgs 
    {
        [ListOption( "m", "mailboxes",
            Required = false,
            Delimiter = ',',
            ValueDescriptor = "Mailboxes",
            Description = "Mailboxes to prep" )]
        public IEnumerable<string> Mailboxes
        {
            get;
            set;
        }
    }
}
