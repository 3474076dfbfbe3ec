/*
 * Base for every option attribute. It holds the short and full switch names, which are checked for
 * allowed characters when the attribute is built. It also carries the help text and flags that
 * option handling reads.
 */
using System;

namespace Evrania.Command
{
    /// <summary>
    /// ArgumentAttributeBase
    ///
    /// ------------------------------------------------------------------------
    /// Common base for all argument option attributes; holds the names and
    /// the descriptive information used for parsing and help.
    /// ------------------------------------------------------------------------
    /// </summary>
    public abstract class ArgumentAttributeBase : Attribute
    {
        /// <summary>
        /// Constructs a new argument attribute.
        /// </summary>
        /// <param name="shortname">The short name of the argument.</param>
        /// <param name="fullname">The full name of the argument.</param>
        public ArgumentAttributeBase(string shortname, string fullname)
        {
            // The check runs when the attribute object is constructed, and that happens when
            // reflection reads the attributes, so a bad name fails at run time.
            this.ShortName = Validate(shortname);
            this.FullName = Validate(fullname);
            // Options appear in help unless HelpVisible is turned off. Required and
            // ControlArgument start false, and the text properties start null.
            this.HelpVisible = true;
        }

        public string ShortName { get; internal set; }
        public string FullName { get; internal set; }
        public virtual bool Required { get; set; }
        public string ValueDescriptor { get; set; }
        public string Description { get; set; }
        public bool ControlArgument { get; set; }
        public bool HelpVisible { get; set; }

        /// <summary>
        /// Only letters, digits, '-' and '?' are allowed: "out-dir" and "?" pass, while "out_dir"
        /// throws ApplicationException. Null or empty names are returned unchanged, so an option
        /// may have only one of its two names.
        /// </summary>
        private string Validate(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                foreach (char ch in name)
                {
                    if (!char.IsLetterOrDigit(ch) && ch != '-' && ch != '?')
                        throw new ApplicationException(string.Format("argument names must be alphanumeric: {0}", name));
                }
            }
            return name;
        }
    }
}
