/*
 * Command that empties the stored list of processed mailboxes, so later prep runs treat every
 * mailbox as new. It clears the "processed" key in the same "graymail-prep" cache that PrepApp
 * adds to and List-Processed reads.
 */
using Evrania.Command;
using System;
using Evrania.Settings;

namespace Evrania.Graymail
{
    [CommandAttribute( "Clear-Processed",
        ListOrder = 21,
        Description = "Removes list of processed mailboxes" )]
    class ClearProcessedApp : CommandApplication<NoArgs>
    {
        protected override bool Main( NoArgs args )
        {
            try
            {
                Cmd.WriteFixed( 50, "Clearing Processed Mailboxes..." );
                ClearProcessed();
                Cmd.Write( "Done!" ).Break();
            }
            catch( Exception ex )
            {
                // A cache error is reported and turned into a false result rather than
                // propagating.
                Cmd.Error( "Fail!" ).Break();
                Cmd.Pad( 3, ' ' ).WarnLine( ex.Message );
                return false;
            }

            return true;
        }

        void ClearProcessed()
        {
            var cache = new IsoCache( "graymail-prep" );
            cache.Clear( "processed" );
        }
    }
}
