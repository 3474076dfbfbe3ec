/*
 * Prep command whose mailboxes are the members of an Exchange distribution group, resolved through
 * the connected service. PrepApp does the processing; this class supplies the member addresses and
 * uses the group address as the report input.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.Linq;

namespace Evrania.Graymail
{
    [CommandAttribute( "Prep-Group",
        ListOrder = 11,
        HelpFile = "Evrania.Graymail.Help.PrepGroup.help",
        Description = "Prep Mailboxes in Exchange Group" )]
    class PrepGroupApp : PrepApp<PrepGroupArgs>
    {
        public override IEnumerable<string> GetAddresses( PrepGroupArgs args, PrepConnector prepper )
        {
            Cmd.WriteFixed( 50, "Resolving Group {0}...", args.Group );
            // Select is deferred, so the projection runs again each time PrepApp enumerates the
            // result, after Done! has been printed.
            var results = new DistributionListResolver(prepper.Service).GetMailboxes(args.Group).Select(m => m.Address);
            Cmd.Write( "Done!" ).Break();
            return results;
        }

        public override string GetInput( PrepGroupArgs args )
        {
            return args.Group;
        }
    }

    class PrepGroupArgs : PrepArgs
    {
        [StringOption( "g", "group",
            Required = true,
            MinimumLength = 1,
            MaximumLength = 1024,
            ValueDescriptor = "Exchange Group",
            Description = "Exchange Group mail address" )]
        public string Group
        {
            get;
            set;
        }
    }
}
