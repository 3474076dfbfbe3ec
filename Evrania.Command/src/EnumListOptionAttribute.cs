/*
 * Abstract base for options that take several enum values in one delimited argument. It carries no
 * default of its own.
 */
using System;

namespace Evrania.Command
{
   [AttributeUsage(
        AttributeTargets.Property,
        AllowMultiple = false,
        Inherited = true)]
    public abstract class EnumListOptionAttribute : ArgumentAttributeBase
    {
        public EnumListOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            // A comma delimiter and an item count from 0 to 1024, the same starting values as
            // ListOptionAttribute.
            Delimiter = ',';
            MininumValueCount = 0;
            MaximumValueCount = 1024;
        }

        public char Delimiter { get; set; }
        public int MininumValueCount { get; set; }
        public int MaximumValueCount { get; set; }

    }

}
