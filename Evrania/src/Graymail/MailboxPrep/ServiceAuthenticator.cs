/*
 * Applies credentials from a ConnectContext or from explicit arguments to a shared ExchangeService
 * and records the user, domain and mailbox in use. ValidateBinding should run after the URL and
 * credentials are set, because it calls the server and fills in a missing mailbox from a directory
 * lookup.
 */
using System.Linq;
using System.Net;
using Microsoft.Exchange.WebServices.Data;

namespace Evrania.Graymail.MailboxPrep
{
    public class ServiceAuthenticator
    {
        private ExchangeService c_service;

        public string User { get; set; }
        public string Domain { get; set; }
        public string Mailbox { get; set; }

        public ServiceAuthenticator(ExchangeService service) { c_service = service; }

        /// <summary>
        /// For integrated authentication the service's existing credentials are left unchanged.
        /// </summary>
        public void Authenticate() { }

        public void Authenticate(string user, string pass)
        {
            User = user;
            Domain = null;
            Mailbox = null;
            c_service.Credentials = new NetworkCredential(User, pass);
        }
        public void Authenticate(string user, string pass, string domain)
        {
            User = user;
            Domain = domain;
            Mailbox = null;
            c_service.Credentials = new NetworkCredential(User, pass, Domain);
        }
        public void Authenticate(ConnectContext context)
        {
            User = context.User;
            Domain = context.Domain;

            if (context.IsIntegratedAuthentation)
                 Authenticate();
            else if (context.IsUserPrinciple)
                Authenticate(context.User, context.Pass);
            else Authenticate(context.User, context.Pass, context.Domain);
            // Mailbox is set last because the credential overloads reset it to null, and the
            // user-only overload also clears Domain.
            Mailbox = context.Mailbox;
        }

        public void ValidateBinding()
        {
            // Binding the Inbox forces a server call, so bad credentials or a wrong URL throw
            // here.
            Folder folder = Folder.Bind(c_service, WellKnownFolderName.Inbox);
            int count = folder.ChildFolderCount;

            if (string.IsNullOrEmpty(Mailbox))
            {
                NameResolutionCollection resolutions = c_service.ResolveName(User, ResolveNameSearchLocation.DirectoryOnly, false);
                // The first directory match supplies the address, and with no match Mailbox stays
                // empty.
                if (resolutions.Any())
                    Mailbox = resolutions.First().Mailbox.Address;
            }
        }
    }
}
