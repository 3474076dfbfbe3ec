/*
 * Marks the property that requests help. The default switches are "?" and "help", which pass the
 * name check because ArgumentAttributeBase allows '?'. The class is internal, so only this library
 * can apply it.
 */
using System;
using System.Linq;

namespace Evrania.Command
{
    /// <summary>
    /// HelpArgOptionAttribute
    ///
    /// ------------------------------------------------------------------------
    /// This attribute is used to decorate an argument property in a class 
    /// derived from UserAppArgs. Only one should exist per class!!! Hiding it
    /// hides it from UsageInfo only; it still works for display help...
    /// ------------------------------------------------------------------------
    /// </summary>
    [AttributeUsage(
         AttributeTargets.Property,
         AllowMultiple = false,
         Inherited = true)]
    internal class HelpOptionAttribute : ArgumentAttributeBase
    {
        /// <summary>
        /// Constructs a new Help argument attribute with default values "?" and "help"
        /// for short and long names.
        /// </summary>
        public HelpOptionAttribute()
            : this("?", "help")
        {
        }

        /// <summary>
        /// Constructs a new Help argument attribute.
        /// </summary>
        /// <param name="shortname">The short name of the argument.</param>
        /// <param name="fullname">The full name of the argument.</param>
        public HelpOptionAttribute(string shortname, string fullname)
            : base(shortname, fullname)
        {
            this.Required = true;
            this.Description = "displays this helpful message";
        }

        /// <summary>
        /// Default is fixed at false, so help stays off unless its switch is given.
        /// </summary>
        public bool Default { get { return false; } }

        /// <summary>
        /// Required always reads false and discards any value assigned to it, so the help switch
        /// always counts as optional, whatever a caller or constructor sets.
        /// </summary>
        public override bool Required { get { return false; } set { } }
    }
}
