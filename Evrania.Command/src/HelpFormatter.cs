/*
 * Builds the text pieces of a usage line: the switch syntax for one argument and the note showing
 * its default.
 */
using System;

namespace Evrania.Command
{
    class HelpFormatter
    {
        /// <summary>
        /// An optional switch is wrapped in brackets, and a required one starts with a space so the
        /// two line up. Example: ("f", "file", true, "path") gives "[-f | -file &lt;path&gt;]". A
        /// value that starts with '?' marks the value as optional: "?level" gives "
        /// [&lt;level&gt;]".
        /// </summary>
        internal static string ArgSwitch(string shortname, string longname, bool optional, string value = null)
        {
            string help = string.Empty;

            if (optional)
                help += "[";
            else
                help += " ";

            if (!string.IsNullOrEmpty(shortname))
                help += "-" + shortname;

            if (!string.IsNullOrEmpty(shortname) && !string.IsNullOrEmpty(longname))
                help += " | ";

            if (!string.IsNullOrEmpty(longname))
                help += "-" + longname;

            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("?") && value.Length > 1)
                {
                    help += " [<" + value.Substring(1) + ">]";
                }
                else
                {
                    help += " <" + value + ">";
                }
            }

            if (optional)
                help += "]";

            return help;
        }

        /// <summary>
        /// Null or empty defaults produce no note at all.
        /// </summary>
        internal static string DefaultValue(string def)
        {
            if (string.IsNullOrEmpty(def))
                return string.Empty;

            return string.Format("(default: {0})", def);
        }
    }
}
