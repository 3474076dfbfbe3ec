/*
 * Abstract base for single-value enum options. Derived attributes that declare no AttributeUsage
 * of their own take this one, which limits them to properties.
 */
using System;

namespace Evrania.Command
{
    [AttributeUsage(
        AttributeTargets.Property,
        AllowMultiple = false,
        Inherited = true)]
    public abstract class EnumOptionAttribute : ArgumentAttributeBase
    {
        public EnumOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
        }
    }
}
