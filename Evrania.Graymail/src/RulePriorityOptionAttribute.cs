/*
 * Option attribute for RulePriority arguments such as PrepArgs.Priority; unless the usage sets
 * Default, the priority falls back to Normal.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;

namespace Evrania.Graymail
{
    public class RulePriorityOptionAttribute : EnumOptionAttribute, IEnumOption<RulePriority>
    {
        public RulePriorityOptionAttribute(string shortname, string fullname) : base(shortname, fullname)
        {
            Default = RulePriority.Normal;
        }

        public RulePriority Default
        {
            get;
            set;
        }
    }
}
