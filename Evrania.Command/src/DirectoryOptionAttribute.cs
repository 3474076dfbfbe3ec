/*
 * Declares a directory-path argument with a default directory and a MustExist flag.
 */
using System;
using System.Linq;

using System.IO;

namespace Evrania.Command
{
    /// <summary>
    /// DirectoryArgOptionAttribute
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
    public class DirectoryOptionAttribute : ArgumentAttributeBase
    {
        /// <summary>
        /// Constructs a new Directory argument attribute.
        /// </summary>
        /// <param name="shortname">The short name of the argument.</param>
        /// <param name="fullname">The full name of the argument.</param>
        public DirectoryOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            // The default is the process's current directory at the moment this attribute object
            // is created. That happens when reflection reads the attribute at run time, not when
            // the tool is compiled. MustExist starts false.
            this.Default = System.IO.Directory.GetCurrentDirectory();
            this.MustExist = false;
        }

        /// <summary>
        /// Default Value Accessor
        /// </summary>
        public string Default { get; set; }

        /// <summary>
        /// Accessor of File Flag
        /// </summary>
        public bool MustExist { get; set; }
    }
}
