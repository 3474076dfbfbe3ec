/*
 * Shared flow for the prep commands: subclasses supply only the mailbox addresses and a label for
 * the input. Main connects through PrepConnector and compares the addresses with the processed
 * list in the "graymail-prep" cache. It then preps each mailbox not yet processed, or every
 * mailbox with Force, writes the summary and optionally mails it. Last, it adds the newly prepped
 * addresses to the processed list.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Evrania.Settings;

namespace Evrania.Graymail
{
    abstract class PrepApp<T> : CommandApplication<T>
        where T : PrepArgs, new()
    {
        protected override bool Main( T args )
        {
            // Captured before connecting, so the reported execution time covers the whole run.
            var started = DateTime.Now;

            try
            {
                var prepper = new PrepConnector(Cmd, false);

                if( !prepper.Initialise() )
                {
                    return false;
                }

                var mailboxes = GetAddresses(args, prepper);

                Cmd.WriteLine("Found {0} Mailboxes to Prep", mailboxes.Count());
                
                var processed = GetProcessed();

                if( processed.Count() > 0 )
                {
                    // Example: mailboxes {a, b, c} with processed {b, d} give 1 here and 2 in the
                    // Processing line below.
                    var count = mailboxes.Intersect(processed).Count();

                    if( count > 0 )
                    {
                        Cmd.Pad(3, ' ').WriteLine( "...of which {0} have already been processed", count );
                    }
                }

                var newly = new List<string>();

                Cmd.Break().WriteLine( "Processing {0} Mailboxes", mailboxes.Except(processed).Count() );
                Cmd.Indent(3);
                foreach( var m in mailboxes )
                {
                    // Without Force, a cached address goes to IgnoreMailbox instead of being
                    // prepped; the match is an exact, case-sensitive string comparison.
                    if( !args.Force && processed.Contains(m) )
                    {
                        prepper.IgnoreMailbox( m );
                        continue;
                    } 

                    // Only mailboxes for which PrepMailbox returns true are recorded, so one that
                    // returns false is not skipped on later runs.
                    if( prepper.PrepMailbox(m, args.FolderLocation, args.FolderName, args.RuleName, args.Priority, args.Unread, args.Continue, args.Force, false) )
                    {
                        newly.Add( m.ToString() );
                    }
                }
                Cmd.Outdent();

                Cmd.WriteFixed( 50, "Writing Execution Summary..." );

                var report = new PrepReport(started, prepper.Mailbox, GetInput(args), 
                    args.FolderName, args.FolderLocation, args.RuleName, args.Unread, args.Continue, 
                    prepper.Results);

                report.Write( args.Report );

                if( !string.IsNullOrEmpty( args.Notify ) )
                {
                    report.Notify( prepper.Service, args.Notify );
                }

                Cmd.Write( "Done!" ).Break();

                // The processed list is updated only after the report is written and mailed, so an
                // exception there leaves this run's mailboxes unrecorded.
                SetProcessed(newly);
            }
            catch( Exception ex )
            {
                Cmd.Error( "Fail!" ).Break();
                Cmd.Pad( 3, ' ' ).WarnLine( ex.Message );
                return false;
            }

            Cmd.Break().WriteLine( "Complete!" );
            return true;
        }

        public abstract IEnumerable<string> GetAddresses( T args, PrepConnector prepper );
        public abstract string GetInput( T args );

        IEnumerable<string> GetProcessed()
        {
            var cache = new IsoCache("graymail-prep");
            return cache.ReadValues( "processed", new string[] {} );
        }
        
        /// <summary>
        /// Merges with the stored list instead of replacing it, and Union drops duplicates: newly
        /// {a} with stored {a, d} is written as {a, d}.
        /// </summary>
        void SetProcessed( IEnumerable<string> processed )
        {
            var cache = new IsoCache("graymail-prep");
            var stored = cache.ReadValues( "processed", new string[] {} );
            cache.WriteValues( "processed", processed.Union( stored ) );
        }
    }
}
