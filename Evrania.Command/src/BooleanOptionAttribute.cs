/*
 * Declares a true-or-false switch attribute for a property. Default is false unless the attribute
 * usage sets it.
 */
using System;

namespace Evrania.Command
{
    [AttributeUsage(
           AttributeTargets.Property,
           AllowMultiple = false,
           Inherited = true)]
    public class BooleanOptionAttribute : ArgumentAttributeBase
    {
        public BooleanOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
        }

        public bool Default { get; set; }
    }
}
