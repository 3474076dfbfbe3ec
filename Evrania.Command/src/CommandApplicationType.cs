/*
 * Describes one command application type found by reflection: its invoke command, description,
 * help visibility, help file and list order. The values come from a CommandAttribute placed
 * directly on the type. Without one, defaults apply and the type counts as undecorated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evrania.Command
{
    internal class CommandApplicationType
    {
        public CommandApplicationType(Type apptype)
        {
            if (apptype == null)
                throw new ArgumentNullException("apptype");

            this.DeclaredType = apptype;

            // false means only an attribute declared on this type counts, not one inherited from a
            // base class.
            IEnumerable<object> attrs = apptype.GetCustomAttributes(typeof(CommandAttribute), false);

            if (attrs != null && attrs.Any())
            {
                // When there are several attributes, only the first one is used.
                var apptypeAttribute = attrs.First() as CommandAttribute;
                this.InvokeCommand = apptypeAttribute.Invoke;
                this.Description = apptypeAttribute.Description;
                this.Decorated = true;
                this.HelpVisible = apptypeAttribute.HelpVisible;
                this.HelpFile = apptypeAttribute.HelpFile;
                this.ListOrder = apptypeAttribute.ListOrder;
            }
            else
            {
                // Example of an undecorated class "Foo": it is invoked as "Foo", has no
                // description, sits at ListOrder 100 and is left out of command help.
                this.InvokeCommand = apptype.Name;
                this.Description = String.Empty;
                this.Decorated = false;
                this.HelpVisible = false;
                this.HelpFile = null;
                this.ListOrder = 100;
            }
        }

        public Type DeclaredType { get; private set; }

        /// <summary>
        /// The invoke command.
        /// </summary>
        public string InvokeCommand { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// Determines if the command application type was 
        /// decorated with the command attribute which declares
        /// the invoke command and description.
        /// </summary>
        public bool Decorated { get; private set; }

        public bool HelpVisible { get; private set; }

        public string HelpFile { get; private set; }

        public int ListOrder { get; private set; }
    }
}
