/*
 * Command that deletes the saved EWS connection context written by Connect. It loads the context
 * first and refuses to clear one that is not valid, reporting that as a failure rather than
 * silently succeeding.
 */
using Evrania.Command;
using System;
using Evrania.Graymail.MailboxPrep;

namespace Evrania.Graymail
{
    [CommandAttribute( "Disconnect",
        ListOrder = 2,
        HelpFile = "Evrania.Graymail.Help.Disconnect.help",
        Description = "Remove EWS Connection Context" )]
    class DisconnectApp : CommandApplication<DisconnectArgs>
    {
        protected override bool Main( DisconnectArgs args )
        {
            try
            {
                Cmd.WriteFixed( 50, "Removing Connection Context..." );
                var ctx = new ConnectContext().Load();

                // A missing or invalid context is raised as an exception so it takes the same
                // Fail! path as an error while clearing.
                if( !ctx.IsValid )
                {
                    throw new Exception( "Context not found!" );
                }

                ctx.Clear();

                Cmd.Write( "Done!" ).Break();
            }
            catch( Exception ex )
            {
                Cmd.Error( "Fail!" ).Break();
                Cmd.Pad( 3, ' ' ).WarnLine( ex.Message );
                return false;
            }

            return true;
        }
    }

    class DisconnectArgs : CommandArguments
    {
    }
}
