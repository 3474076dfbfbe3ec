using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evrania.Command
{
    /// <summary>
    /// Used to locate and return the system's command applications.
    /// Enumerates over the entry assembly's defined types and
    /// identifies all of those types derived from the base command
    /// application type.
    /// </summary>
    internal class CommandApplicationIdentifier
    {
        public CommandApplicationIdentifier() { }

        /// <summary>
        /// Identifies all of the command applications in the entry
        /// assembly and returns a collection of all applications
        /// found.
        /// </summary>
        public IEnumerable<CommandApplicationType> IdentifyCommandApps()
        {
            List<CommandApplicationType> cmdapps = new List<CommandApplicationType>();
            foreach (var t in Assembly.GetEntryAssembly().GetTypes())
            {
                if (IsCommandAppType(t))
                    cmdapps.Add(new CommandApplicationType(t));
            }
            return cmdapps;
        }

        /// <summary>
        /// Determines if the given type is either a command appliation based
        /// type or a type based on a command application based type.
        /// </summary>
        private bool IsCommandAppType(Type t)
        {
            if (t.Name.StartsWith("CommandApplication") && t.Module.Name == "Evrania.Command.dll")
                return true;

            if (t.BaseType != null)
                return IsCommandAppType(t.BaseType);

            return false;
        }

        /// <summary>
        /// Gets the command application type for a given declared type.
        /// </summary>
        public CommandApplicationType GetCommandApplicationType(Type type)
        {
            return IdentifyCommandApps()
                .FirstOrDefault(t => t.DeclaredType == type);
        }
    }
}
