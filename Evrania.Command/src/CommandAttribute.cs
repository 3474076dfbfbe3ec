using System;

namespace Evrania.Command
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute(string invoke)
        {
            this.Invoke = invoke;
            this.HelpVisible = true;
            this.HelpFile = null;
            this.ListOrder = 100;
        }

        public string Invoke { get; internal set; }

        public string Description { get; set; }

        /// <summary>
        /// Determines if help for this particular command should be shown.
        /// </summary>
        public bool HelpVisible { get; set; }

        public string HelpFile { get; set; }

        /// <summary>
        /// Determines the order of list.
        /// </summary>
        public int ListOrder { get; set; }
    }
}
