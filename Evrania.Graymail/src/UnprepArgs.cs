/*
 * Options shared by every unprep command: the name of the graymail folder and rule to delete, and
 * where the folder lives.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;

namespace Evrania.Graymail
{
    class UnprepArgs : CommandArguments
    {
        /// <summary>
        /// Defaults to Graymail when omitted. A given value must be 1 to 128 characters long.
        /// </summary>
        [StringOption("f", "folder", Required = false, Default = "Graymail", MinimumLength = 1, MaximumLength = 128
            , ValueDescriptor = "Graymail Folder", Description = "Graymail Folder to delete")]
        public string FolderName { get; set; }

        [BulkMailFolderLocationOption("l", "location", ValueDescriptor = "Folder Location", Description = "Graymail Folder location")]
        public BulkMailFolderLocation FolderLocation { get; set; }

        /// <summary>
        /// Defaults to Evrania Graymail Rule, with the same 1 to 128 character limit.
        /// </summary>
        [StringOption("r", "rule", Required = false, Default = "Evrania Graymail Rule", MinimumLength = 1, MaximumLength = 128
            , ValueDescriptor = "Graymail Rule", Description = "Graymail Rule to delete")]
        public string RuleName { get; set; }
    }
}
