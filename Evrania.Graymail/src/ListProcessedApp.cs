/*
 * Command that prints the mailbox addresses recorded as processed in the "graymail-prep" cache,
 * the list that PrepApp adds to and Clear-Processed empties. It reads the stored values once, then
 * prints either the count and one indented line per address or a message that none are known.
 */
using Evrania.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using Evrania.Settings;

namespace Evrania.Graymail
{
    [CommandAttribute( "List-Processed",
        ListOrder = 20,
        Description = "View list of known processed mailboxes" )]
    class ListProcessedApp : CommandApplication<NoArgs>
    {
        protected override bool Main( NoArgs args )
        {
            try
            {
                Cmd.WriteFixed( 50, "Resolving Processed Mailboxes..." );
                var processed = GetProcessed();
                Cmd.Write( "Done!" ).Break();

                if( processed.Count() > 0 )
                {
                    Cmd.WriteLine( "{0} mailboxes known to be processed", processed.Count() );
                    // Indent and Outdent bracket the loop so only the address lines are shifted.
                    Cmd.Indent(3);
                    foreach( var item in processed )
                    {
                            Cmd.WriteLine( "> {0}", item );
                    }
                    Cmd.Outdent();
                }
                else
                {
                    Cmd.WriteLine( "No mailboxes are known to be processed" );
                }
            }
            catch( Exception ex )
            {
                Cmd.Error( "Fail!" ).Break();
                Cmd.Pad( 3, ' ' ).WarnLine( ex.Message );
                return false;
            }

            return true;
        }

        IEnumerable<string> GetProcessed()
        {
            var cache = new IsoCache("graymail-prep");
            // An empty array is supplied as the default value for when nothing is stored under the
            // key.
            return cache.ReadValues( "processed", new string[] {} );
        }
    }
}
