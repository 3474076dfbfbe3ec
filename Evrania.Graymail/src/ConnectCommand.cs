/*
 * Command that signs in to Exchange Web Services and stores the resulting connection context for
 * later commands. Main builds a ConnectContext from the parsed ConnectArgs, then runs service
 * initialisation, endpoint discovery, authentication and binding validation in that order, each
 * with its own status line. The context gets the authenticated mailbox and is saved only after
 * every earlier step succeeds, so a failure at any step never reaches Save.
 */
using Evrania.Command;
using System;
using Microsoft.Exchange.WebServices.Data;
using Evrania.Settings;
using Evrania.Graymail.MailboxPrep;

namespace Evrania.Graymail
{
    [CommandAttribute( "Connect",
        ListOrder = 1,
        HelpFile = "Evrania.Graymail.Help.Connect.help",
        Description = "Connect to Exchange EWS Endpoint" )]
    class ConnectApp : CommandApplication<ConnectArgs>
    {
        protected override bool Main( ConnectArgs args )
        {
            // The password comes from the parsed options when present; otherwise the user is
            // prompted for it.
            var ctx = new ConnectContext
            {
                User = args.User,
                Pass = Args.Pass ?? Cmd.ReadPassword( "Password:" ),
                Domain = args.Domain,
                EwsHost = args.EwsHost
            };

            // Whitespace-only input, such as an empty answer at the prompt, stops the command
            // before any network work.
            if( string.IsNullOrWhiteSpace(ctx.Pass) )
            {
                Cmd.ErrorLine( "No Password supplied!" );
                return false;
            }

            ExchangeService exchange;
            ServiceDiscoverer discoverer;
            ServiceAuthenticator authenticator;

            try
            {
                Cmd.WriteFixed( 50, "Initialising Service..." );
                ServiceValidator.Initialize();
                // The service is pinned to the Exchange 2010 SP1 schema; discovery and
                // authentication below both configure this same instance.
                exchange = new ExchangeService( ExchangeVersion.Exchange2010_SP1 );
                Cmd.Write( "Done!" ).Break();

                Cmd.WriteFixed( 50, "Discovering Service Endpoint..." );
                discoverer = new ServiceDiscoverer( exchange );
                discoverer.Discover( ctx );
                Cmd.Write( "Done!" ).Break();

                Cmd.WriteFixed( 50, "Authenticating Service Connection..." );
                authenticator = new ServiceAuthenticator( exchange );
                authenticator.Authenticate( ctx );
                authenticator.ValidateBinding();
                Cmd.Write( "Done!" ).Break();

                // The mailbox reported by the authenticator, not the user name typed in, is what
                // gets stored and shown.
                ctx.Mailbox = authenticator.Mailbox;

                Cmd.WriteLine( "Authenticated User Context: {0}", ctx.Mailbox );

                Cmd.WriteFixed( 50, "Writing Connection Context..." );
                // Saving is the last step, so a context is only persisted after discovery,
                // authentication and the binding check all pass.
                ctx.Save();
                Cmd.Write( "Done!" ).Break();

                Cmd.Break().InfoLine( "Complete!" );
            }
            catch( Exception ex )
            {
                Cmd.Error( "Fail!" ).Break();
                Cmd.Pad( 3, ' ' ).WarnLine( ex.Message ).Break();
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Options for Connect; only the user is mandatory, and each attribute declares the length
    /// bounds for its value.
    /// </summary>
    class ConnectArgs : CommandArguments
    {
        [StringOption( "u", "user",
            Required = true,
            MinimumLength = 6,
            MaximumLength = 40,
            ValueDescriptor = "Username",
            Description = "Authenticating User Account" )]
        public string User
        {
            get;
            set;
        }

        [StringOption( "p", "pass",
            Default = null,
            Required = false,
            MinimumLength = 6,
            MaximumLength = 40,
            ValueDescriptor = "Password",
            Description = "Authenticating Password" )]
        public string Pass
        {
            get;
            set;
        }

        [StringOption( "d", "domain",
            Required = false,
            MinimumLength = 2,
            MaximumLength = 40,
            ValueDescriptor = "Domain",
            Description = "Authenticating Domain" )]
        public string Domain
        {
            get;
            set;
        }

        /// <summary>
        /// Has no short name, so it can only be given in its long form.
        /// </summary>
        [StringOption( null, "ews",
            Required = false,
            Default = null,
            ValueDescriptor = "EWS Host",
            Description = "EWS Host Name" )]
        public string EwsHost
        {
            get;
            set;
        }
    }
}
