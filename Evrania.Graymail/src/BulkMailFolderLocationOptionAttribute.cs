/*
 * Option attribute for arguments of type BulkMailFolderLocation, used by PrepArgs.FolderLocation;
 * unless the usage sets Default, the location falls back to Inbox.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;

namespace Evrania.Graymail
{
    public class BulkMailFolderLocationOptionAttribute : EnumOptionAttribute, IEnumOption<BulkMailFolderLocation>
    {
        public BulkMailFolderLocationOptionAttribute(string shortname, string fullname) : base(shortname, fullname)
        {
            Default = BulkMailFolderLocation.Inbox;
        }

        public BulkMailFolderLocation Default
        {
            get;
            set;
        }
    }
}
