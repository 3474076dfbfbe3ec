/*
 * Declares a delimited list argument whose value is a string array, with a delimiter and limits on
 * how many items are allowed.
 */
using System;
using System.Linq;


namespace Evrania.Command
{
    /// <summary>
    /// ListOptionAttribute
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
    public class ListOptionAttribute : ArgumentAttributeBase
    {
        /// <summary>
        /// Constructs a new String argument attribute.
        /// </summary>
        /// <param name="shortname">The short name of the argument.</param>
        /// <param name="fullname">The full name of the argument.</param>
        public ListOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            // Default starts as an empty array, not null. The delimiter starts as a comma, and the
            // allowed item count runs from 0 to 1024 unless a tool changes these.
            Default = new string[0];
            Delimiter = ',';
            MininumValueCount = 0;
            MaximumValueCount = 1024;
        }

        /// <summary>
        /// Property accessor for Default value. (String default to an empty array)
        /// </summary>
        public string[] Default { get; set; }
        public char Delimiter { get; set; }
        public int MininumValueCount { get; set; }
        public int MaximumValueCount { get; set; }
    }
}
