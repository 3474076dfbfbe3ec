/*
 * Declares a file-path argument with a default path and a MustExist flag.
 */
using System;
using System.Linq;

namespace Evrania.Command
{
    /// <summary>
    /// FileArgOptionAttribute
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
    public class FileOptionAttribute : ArgumentAttributeBase
    {
        /// <summary>
        /// Constructs a new File argument attribute.
        /// </summary>
        /// <param name="shortname">The short name of the argument.</param>
        /// <param name="fullname">The full name of the argument.</param>
        public FileOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            // Unlike the e-mail and regex options, Default starts as null, so no path is implied
            // unless a tool supplies one. MustExist starts false.
            this.Default = null;
            this.MustExist = false;
        }

        /// <summary>
        /// Default value accessor.
        /// </summary>
        public string Default { get; set; }

        /// <summary>
        /// Accessor to the primary test of validity of the file...
        /// </summary>
        public bool MustExist { get; set; }

    }
}
