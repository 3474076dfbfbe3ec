/*
 * Preps each Exchange mailbox named in the arguments through a PrepConnector, as a command kept
 * out of help. Main initialises the connector, then calls PrepMailbox once per address with the
 * folder, rule, priority and flag settings from the same arguments. Any exception ends the run
 * with false after printing the message and stack trace.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evrania.Graymail
{
    [CommandAttribute( "Debug-Mailbox",
        HelpVisible = false,
        Description = "Debug problematic Exchange Mailbox" )]
    class DebugMailboxApp : CommandApplication<PrepMailboxArgs>
    {
        protected override bool Main( PrepMailboxArgs args )
        {
            try
            {
                var prepper = new PrepConnector(Cmd, false);

                if( !prepper.Initialise() )
                {
                    return false;
                }

                var mailboxes = GetAddresses(args, prepper);

                Cmd.WriteLine("Found {0} Mailboxes to Prep", mailboxes.Count());
                
                Cmd.Break().WriteLine( "Processing {0} Mailboxes", mailboxes.Count() );
                Cmd.Indent(3);
                foreach( var m in mailboxes )
                {
                    prepper.PrepMailbox(m, args.FolderLocation, args.FolderName, args.RuleName, args.Priority, args.Unread, args.Continue, args.Force, true);
                }
                Cmd.Outdent();

                Cmd.Write( "Done!" ).Break();
            }
            catch( Exception ex )
            {
                Cmd.Outdent();
                Cmd.Error( "Fail!" ).Break();
                Cmd.Pad( 3, ' ' ).WarnLine( ex.Message );
                Cmd.Pad( 3, ' ' ).ErrorLine(ex.StackTrace);
                return false;
            }

            Cmd.Break().WriteLine( "Complete!" );
            return true;
        }

        public IEnumerable<string> GetAddresses( PrepMailboxArgs args, PrepConnector prepper )
        {
            // With no Mailboxes given, the list is empty, so the loop runs zero times and the run
            // still ends with Done and Complete.
            return args.Mailboxes ?? new string[]{};
        }

        public string GetInput( PrepMailboxArgs args )
        {
            var mailboxes = args.Mailboxes ?? new string[]{};

            // An empty list gives null from FirstOrDefault and a single address gives itself; two
            // or more addresses give the fixed label instead.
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
}
