/*
 * Options shared by every prep command, read by PrepApp.Main for prepping and for the report. Each
 * property's option attribute supplies its switch names, default value and bounds.
 */
using System.IO;
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;

namespace Evrania.Graymail
{
    class PrepArgs : CommandArguments
    {
        [StringOption( "f", "folder",
            Required = false,
            Default = "Graymail",
            MinimumLength = 1,
            MaximumLength = 128,
            ValueDescriptor = "Folder Name",
            Description = "Graymail Folder to create" )]
        public string FolderName
        {
            get;
            set;
        }

        /// <summary>
        /// No Default is set here, so the attribute's own default of Inbox applies.
        /// </summary>
        [BulkMailFolderLocationOption( "l", "location",
            ValueDescriptor = "Folder Location",
            Description = "Graymail Folder location" )]
        public BulkMailFolderLocation FolderLocation
        {
            get;
            set;
        }

        [StringOption( "r", "rule",
            Required = false,
            Default = "Evrania Graymail Rule",
            MinimumLength = 1,
            MaximumLength = 128,
            ValueDescriptor = "Rule Name",
            Description = "Graymail Rule to create" )]
        public string RuleName
        {
            get;
            set;
        }

        /// <summary>
        /// Falls back to RulePriority.Normal through RulePriorityOptionAttribute when no value is
        /// given.
        /// </summary>
        [RulePriorityOption( "p", "priority",
            ValueDescriptor = "Rule Priority",
            Description = "Relative Rule Priority in Mailbox" )]
        public RulePriority Priority
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as Unread here, while the report template receives its inverse as read.
        /// </summary>
        [BooleanOption( "u", "unread",
            Default = false,
            ValueDescriptor = "Leave Unread",
            Description = "Leave Message marked as Unread" )]
        public bool Unread
        {
            get;
            set;
        }

        [BooleanOption( "c", "continue",
            Default = false,
            ValueDescriptor = "Continue Rules",
            Description = "Continue Rules Processing after matching item" )]
        public bool Continue
        {
            get;
            set;
        }

        /// <summary>
        /// MustExist is false because the summary is an output file that File.WriteAllText creates
        /// or overwrites.
        /// </summary>
        [FileOption( "s", "summary",
            Required = false,
            MustExist = false,
            Default = "MailboxPrepSummary.html",
            ValueDescriptor = "File Name",
            Description = "Write Complete Summary to this location" )]
        public FileInfo Report
        {
            get;
            set;
        }

        /// <summary>
        /// When empty, PrepApp skips mailing; otherwise the report is sent to this address through
        /// the connected Exchange service.
        /// </summary>
        [EmailOption( "n", "notify",
            Required = false,
            ValueDescriptor = "Email Address",
            Description = "Send Completion Report to this address" )]
        public string Notify
        {
            get;
            set;
        }

        /// <summary>
        /// Long form only; when set, mailboxes already on the processed list are prepped again, and
        /// the flag is also passed on to PrepMailbox.
        /// </summary>
        [BooleanOption( null, "force",
            Required = false,
            Default = false,
            ValueDescriptor = "force",
            Description = "Force Prep on specified Mailboxes" )]
        public bool Force
        {
            get;
            set;
        }
    }
}
