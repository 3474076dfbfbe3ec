/*
 * Declares an e-mail address argument with a text default.
 */
using System;
using System.Linq;

namespace Evrania.Command
{
    /// <summary>
    /// EmailArgOptionAttribute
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
    public class EmailOptionAttribute : ArgumentAttributeBase
    {
        /// <summary>
        /// Constructs a new Email argument attribute.
        /// </summary>
        /// <param name="shortname">The short name of the argument.</param>
        /// <param name="fullname">The full name of the argument.</param>
        public EmailOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            // The default is an empty string, not null. HelpFormatter.DefaultValue treats empty
            // and null alike and prints no default note for either.
            this.Default = string.Empty;
        }

        /// <summary>
        /// Default Value
        /// </summary>
        public string Default { get; set; }

    }
}
