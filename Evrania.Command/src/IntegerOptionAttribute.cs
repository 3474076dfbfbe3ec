/*
 * Declares an integer argument with a default value and an allowed range given by a minimum and a
 * maximum.
 */
using System;
using System.Linq;


namespace Evrania.Command
{
    /// <summary>
    /// IntegerArgOptionAttribute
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
    public class IntegerOptionAttribute : ArgumentAttributeBase
    {
        /// <summary>
        /// Constructs a new Integer argument attribute.
        /// </summary>
        /// <param name="shortname">The short name of the argument.</param>
        /// <param name="fullname">The full name of the argument.</param>
        public IntegerOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            // With these starting values every Int32 lies within the range, so the bounds only
            // narrow anything when a tool sets MinimumValue or MaximumValue. Default starts at 0.
            this.Default = 0;
            this.MinimumValue = Int32.MinValue;
            this.MaximumValue = Int32.MaxValue;
        }

        /// <summary>
        /// Property accessor for Default value. (Integer)
        /// </summary>
        public Int32 Default { get; set; }

        /// <summary>
        /// Property accessor for Minimum value. (Integer)
        /// </summary>
        public Int32 MinimumValue { get; set; }

        /// <summary>
        /// Property accesor for Maximum value. (Integer)
        /// </summary>
        public Int32 MaximumValue { get; set; }
    }

}
