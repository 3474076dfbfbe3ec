/*
 * Adds an optional comma-delimited mailbox list to the shared unprep options; for example, a,b
 * becomes two entries.
 */
using System.Collections.Generic;
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;

namespace Evrania.Graymail
{
    class UnprepMailboxArgs : UnprepArgs
    {
        [ListOption("m", "mailboxes", Required = false, Delimiter = ',',
            ValueDescriptor = "Mailboxes", Description = "Mailboxes to Unprep")]
        public IEnumerable<string> Mailboxes { get; set; }
    }
}
