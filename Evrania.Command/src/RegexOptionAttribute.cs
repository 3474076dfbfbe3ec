/*
 * Declares a text argument that carries a regular expression Pattern and a text Default.
 */
using System;
using System.Linq;

using System.Text.RegularExpressions;

namespace Evrania.Command
{
    /// <summary>
    /// RegexArgOptionAttribute
    ///
    /// ------------------------------------------------------------------------
    /// This attribute is used to decorate an argument property in a class 
    /// derived from UserAppArgs.
    /// ------------------------------------------------------------------------
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property,
        AllowMultiple = false,
        Inherited = true)]
    public class RegexOptionAttribute : ArgumentAttributeBase
    {
        /// <summary>
        /// Constructs a new Regex argument attribute.
        /// </summary>
        /// <param name="shortname">The short name of the argument.</param>
        /// <param name="fullname">The full name of the argument.</param>
        public RegexOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            // Default starts as an empty string, not null, so HelpFormatter.DefaultValue shows no
            // default note for it. Pattern stays null until a tool sets it where it applies the
            // attribute.
            this.Default = string.Empty;
        }

        /// <summary>
        /// Property accessor for Regex expression string.
        /// </summary>
        public string Pattern { get; set; }

        /// <summary>
        /// Property accessor for Default value (String).
        /// </summary>
        public string Default { get; set; }
    }
}
