/*
 * Flattens an Exchange distribution list into the mailboxes it contains and recurses through
 * nested groups in ExpandGroup. A shared set of group addresses already expanded, reset at each
 * GetMailboxes call, stops cycles and repeated groups.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace Evrania.Graymail.MailboxPrep
{
    public class DistributionListResolver
    {
        private ExchangeService c_service;
        /// <summary>
        /// Addresses are compared ignoring case, and because one set serves each call, an instance
        /// should run one expansion at a time.
        /// </summary>
        private HashSet<string> c_expanded = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        public DistributionListResolver(ExchangeService service) { c_service = service; }

        public IEnumerable<EmailAddress> GetMailboxes(string dlist)
        {
            c_expanded.Clear();
            return ExpandGroup(new EmailAddress(dlist));
        }
        private IEnumerable<EmailAddress> ExpandGroup(EmailAddress dlist)
        {
            // If group A contains B and B contains A, the inner A is skipped here and yields no
            // members.
            if (!c_expanded.Add(dlist.Address))
                return new EmailAddress[0];
            ExpandGroupResults results = null;
            try { results = c_service.ExpandGroup(dlist); }
            catch (ServiceResponseException ex)
            {
                // This error code is rethrown as an ApplicationException naming the address, and
                // any other service error passes through.
                if ((int)ex.ErrorCode == 295)
                    throw new ApplicationException(string.Format("{0} does not contain a valid group [{1}]", dlist, ex.ErrorCode));
                else throw ex;
            }

            if (results != null)
            {
                List<EmailAddress> addresses = new List<EmailAddress>();
                foreach (EmailAddress address in results.Members)
                {
                    // Only mailboxes and public groups are kept, and a mailbox that sits in two
                    // groups appears twice.
                    if (address.MailboxType == MailboxType.Mailbox)
                        addresses.Add(address);
                    else if (address.MailboxType == MailboxType.PublicGroup)
                        addresses.AddRange(ExpandGroup(address));
                }
                return addresses;
            }
            return new EmailAddress[0];
        }
    }
}
