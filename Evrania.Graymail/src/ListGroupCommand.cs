/*
 * Hidden diagnostic command that lists the members of an Exchange distribution group. It connects
 * through PrepConnector, which can end the command with false when initialisation fails, then
 * resolves the group with DistributionListResolver and prints each member's address and name on
 * its own indented line.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace Evrania.Graymail
{
    [CommandAttribute( "List-Group",
        HelpVisible = false,
        Description = "Lists Mailboxes in Exchange Group" )]
    class ListGroupApp : CommandApplication<ListGroupArgs>
    {
        protected override bool Main(ListGroupArgs args)
        {
            try
            {
                var prepper = new PrepConnector(Cmd, false);

                if (!prepper.Initialise())
                {
                    return false;
                }

                Cmd.WriteFixed(50, "Resolving Group {0}...", args.Group);
                // Prep-Group makes the same resolver call, so this output shows the addresses that
                // command would work on.
                var results = new DistributionListResolver(prepper.Service).GetMailboxes(args.Group);
                Cmd.Write("Done!").Break();
                
                // Count() and the foreach each enumerate results, so a lazily built sequence is
                // walked twice.
                Cmd.WriteLine("Found {0} entities in group", results.Count());
                foreach (var entry in results)
                {
                    Cmd.Pad(3, ' ').WriteLine("{0}, {1}", entry.Address, entry.Name);
                }
            }
            catch (Exception ex)
            {
                Cmd.Error("Fail!").Break();
                Cmd.Pad(3, ' ').WarnLine(ex.Message);
                return false;
            }

            // Complete! is printed only on success; the catch block returns before reaching it.
            Cmd.Break().WriteLine("Complete!");
            return true;
        }
    }

    class ListGroupArgs : CommandArguments
    {
        [StringOption("g", "group",
            Required = true,
            MinimumLength = 1,
            MaximumLength = 1024,
            ValueDescriptor = "Exchange Group",
            Description = "Exchange Group mail address")]
        public string Group
        {
            get;
            set;
        }
    }
}
