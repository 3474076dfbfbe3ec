/*
 * Sets the ExchangeService endpoint from a ConnectContext. It uses autodiscovery on the User
 * address when EwsHost is empty, and otherwise builds the EWS URL from that host.
 */
using System;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace Evrania.Graymail.MailboxPrep
{
    public class ServiceDiscoverer
    {
        private ExchangeService c_service;

        public ServiceDiscoverer(ExchangeService service) { c_service = service; }

        public void Discover(ConnectContext context)
        {
            if (context.AutoDiscover)
                AutoDiscover(context.User);
            else
                ManuallySpecify(context.EwsHost);
        }

        public void AutoDiscover(string email)
        {
            // Autodiscover redirects are followed only when ServiceValidator approves them, which
            // means https targets only.
            c_service.AutodiscoverUrl(email, ServiceValidator.RedirectionUrlValidationCallback);
        }
        public void ManuallySpecify(string host)
        {
            c_service.Url = BuildEwsEndpoint(host);
        }

        private Uri BuildEwsEndpoint(string host)
        {
            // A host of exch01 gives the path /EWS/Exchange.asmx over https on that host, and a
            // host the Uri constructor cannot parse throws.
            return new Uri(string.Format(@"https://{0}/EWS/Exchange.asmx", host));
        }
    }
}
