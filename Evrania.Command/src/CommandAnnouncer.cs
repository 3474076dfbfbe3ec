/*
 * Writes the user-facing console text: the intro banner, closing lines, error reports, usage and
 * argument help, and the results of argument-set actions. Each method writes through the
 * CommandConsole it is given. Every PushStyle is matched by a PopStyle and every Indent by an
 * Outdent, so style and indentation are back where they were when a method returns. Tables are
 * made by configuring a grid with SetGrid and then writing rows into it. SwitchesHelp serves both
 * application help and control help, and a flag chooses which group of arguments it shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evrania.Command
{
    internal class CommandAnnouncer
    {
        public CommandAnnouncer() { }

        public void Intro(CommandConsole cmd, ApplicationInfo appInfo)
        {
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("{0} [v{1}]", appInfo.Title, appInfo.Version).PopStyle();
            cmd.Indent(3);
            cmd.WriteLineIf(!String.IsNullOrWhiteSpace(appInfo.Description), appInfo.Description);
            cmd.WriteLineIf(!String.IsNullOrWhiteSpace(appInfo.Company), appInfo.Company);
            cmd.WriteLineIf(!String.IsNullOrWhiteSpace(appInfo.Copyright), appInfo.Copyright);
            cmd.Outdent();
        }

        /// <summary>
        /// Prints a separator line and then fixed support lines.
        /// </summary>
        public void Outro(CommandConsole cmd)
        {
            cmd.WriteLine("---");
            cmd.WriteLine("Evrania Support");
            cmd.WriteLine("support@vendor.example");
        }

        public void RuntimeException(CommandConsole cmd, Exception ex)
        {
            cmd.WriteLine();
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("ERROR IN PROCESSING!").PopStyle();
            // The exception object itself is written, not just its message.
            cmd.PushStyle(ConsoleStyle.Error).WriteLine(ex).PopStyle();
        }

        public void ArgumentError(CommandConsole cmd, ArgumentException aex)
        {
            cmd.WriteLine();
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("ERROR IN ARGUMENTS:").PopStyle();
            // When the argument exception wraps an AggregateException, each inner error gets its
            // own indented line. Otherwise only the argument exception's own message is printed.
            if (aex.InnerException is AggregateException)
            {
                AggregateException agex = (aex.InnerException as AggregateException);
                cmd.PushStyle(ConsoleStyle.Error).Indent(3);
                foreach (Exception ex in agex.InnerExceptions)
                {
                    cmd.WriteLine("{0}", ex.Message);
                }
                cmd.Outdent().PopStyle();
            }
            else
            {
                cmd.PushStyle(ConsoleStyle.Error).Indent(3).WriteLine("{0}", aex.Message).Outdent().PopStyle();
            }
            cmd.WriteLine();
        }

        /// <summary>
        /// Same layout as ArgumentError, but for a plain message string.
        /// </summary>
        public void BuildError(CommandConsole cmd, string message)
        {
            cmd.WriteLine();
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("ERROR IN BUILD:").PopStyle();
            cmd.PushStyle(ConsoleStyle.Error).Indent(3).WriteLine("{0}", message).Outdent().PopStyle();
            cmd.WriteLine();
        }

        public void Help(CommandConsole cmd, CommandApplicationType appType, ApplicationInfo appInfo, IList<Tuple<PropertyInfo, ArgumentAttributeBase>> props)
        {
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("USAGE:").PopStyle();

            // Only decorated types show their invoke command. For other types command is null,
            // which String.Format renders as empty. Example: executable "tool" and invoke "build"
            // give "> tool [build] (arguments) | [-? | -help]".
            string command = appType.Decorated
                ? String.Format("[{0}] ", appType.InvokeCommand)
                : null;

            cmd.Indent(3).WriteLine("> {0} {1}(arguments) | [-? | -help]", appInfo.Executable, command).Outdent();
            cmd.WriteLine();

            cmd.PushStyle(ConsoleStyle.Info).WriteLine("ARGUMENTS:").PopStyle();
            // false selects the non-control arguments.
            SwitchesHelp(cmd, props,false);

            // Extra help text is shown only when the command declares a help file.
            if (!String.IsNullOrEmpty(appType.HelpFile))
            {
                new CommandHelp(cmd, appType, appInfo).Show();
            }
        }

        public void CommandHelp(CommandConsole cmd, ApplicationInfo appInfo, IEnumerable<CommandApplicationType> apps, string helpfile)
        {
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("USAGE:").PopStyle();
            cmd.Indent(3).WriteLine("> {0} (command) (arguments) | [--? | --help]", appInfo.Executable).Outdent();
            cmd.WriteLine();

            cmd.PushStyle(ConsoleStyle.Info).WriteLine("COMMANDS:").PopStyle();
            // Columns: a 3-space indent, a 36-wide left-aligned command name, a 1-space gap and a
            // 42-wide description.
            cmd.SetGrid()
                .AddConstantColumn(3, ' ')
                .AddFixedWidthColumn(36, CommandGrid.TextAlign.Left)
                .AddConstantColumn(1, ' ')
                .AddFixedWidthColumn(42, CommandGrid.TextAlign.Left);

            // The sort key pads ListOrder to three digits and appends the command, so commands
            // sort by number and then by name. Example: ListOrder 5 "zip" gives "005zip", which
            // sorts ahead of ListOrder 100 "add" as "100add". Commands with HelpVisible false are
            // sorted too but write no row.
            foreach (CommandApplicationType type in apps.OrderBy(t => String.Format("{0:D3}{1}", t.ListOrder, t.InvokeCommand)))
            {
                if (type.HelpVisible)
                    cmd.WriteGridRow(type.InvokeCommand, type.Description);
            }

            // The shared help file is shown after the command list, and only when one is given.
            if (!String.IsNullOrEmpty(helpfile))
            {
                new CommandHelp(cmd, appInfo, helpfile).Show();
            }
        }

        public void ControlHelp(CommandConsole cmd, ApplicationInfo appInfo, IList<Tuple<PropertyInfo, ArgumentAttributeBase>> props)
        {
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("CONTROL:").PopStyle();
            cmd.Indent(3).WriteLine("> {0} (control-arguments) | [--? | --help]", appInfo.Executable).Outdent();
            cmd.WriteLine();

            cmd.PushStyle(ConsoleStyle.Info).WriteLine("CONTROL-ARGUMENTS:").PopStyle();
            // true selects only the control arguments.
            SwitchesHelp(cmd, props, true);
        }

        /// <summary>
        /// Writes one row per attribute: switch syntax, description and default. A row is written
        /// only when the attribute's ControlArgument equals the flag and the attribute is
        /// help-visible. The chain of type checks decides how the value placeholder and the default
        /// are formatted. An attribute of any type not listed writes nothing.
        /// </summary>
        public void SwitchesHelp(CommandConsole cmd, IList<Tuple<PropertyInfo, ArgumentAttributeBase>> props,bool control)
        {
            // Columns: a 3-space indent, a 36-wide switch, a gap, a 42-wide description, a gap,
            // and a default column that takes the remaining width.
            cmd.SetGrid()
              .AddConstantColumn(3, ' ')
              .AddFixedWidthColumn(36, CommandGrid.TextAlign.Left)
              .AddConstantColumn(1, ' ')
              .AddFixedWidthColumn(42, CommandGrid.TextAlign.Left)
              .AddConstantColumn(1, ' ')
              .AddVariableWidthColumn();

            foreach (var pair in props)
            {
                var attribute = pair.Item2;

                if(attribute.ControlArgument==control)
                if (attribute.HelpVisible)
                    if (attribute is StringOptionAttribute)
                    {
                        var attr = pair.Item2 as StringOptionAttribute;
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor ?? "value"),
                            attr.Description,
                            HelpFormatter.DefaultValue(attr.Default));
                    }
                    else if (attribute is BooleanOptionAttribute)
                    {
                        var attr = pair.Item2 as BooleanOptionAttribute;
                        // Booleans are always shown as optional, whatever Required says, with the
                        // placeholder "?true | false".
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, true, "?true | false"),
                            attr.Description,
                            HelpFormatter.DefaultValue(attr.Default.ToString()));
                    }
                    else if (attribute is IntegerOptionAttribute)
                    {
                        var attr = pair.Item2 as IntegerOptionAttribute;
                        // With no descriptor, the placeholder is the allowed range; for example,
                        // minimum 1 and maximum 10 give "1 - 10".
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor ?? String.Format("{0} - {1}", attr.MinimumValue, attr.MaximumValue)),
                            attr.Description,
                            HelpFormatter.DefaultValue(attr.Default.ToString()));
                    }
                    else if (attribute is FileOptionAttribute)
                    {
                        var attr = pair.Item2 as FileOptionAttribute;
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor ?? "filename"),
                            attr.Description,
                            HelpFormatter.DefaultValue(attr.Default));

                    }
                    else if (attribute is DirectoryOptionAttribute)
                    {
                        var attr = pair.Item2 as DirectoryOptionAttribute;
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor ?? "path"),
                            attr.Description,
                            HelpFormatter.DefaultValue(attr.Default));
                    }
                    else if (attribute is ListOptionAttribute)
                    {
                        var attr = pair.Item2 as ListOptionAttribute;
                        // Defaults are joined with the delimiter and a space; for example,
                        // delimiter ',' and defaults "a" and "b" give "a, b".
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor),
                            attr.Description,
                            HelpFormatter.DefaultValue(String.Join(attr.Delimiter + " ", attr.Default)));
                    }
                    else if (attribute is RegexOptionAttribute)
                    {
                        var attr = pair.Item2 as RegexOptionAttribute;
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor),
                            attr.Description,
                            HelpFormatter.DefaultValue(attr.Default));
                    }
                    else if (attribute is EnumOptionAttribute)
                    {
                        var attr = pair.Item2 as EnumOptionAttribute;
                        // Default is found by reflection on the runtime type, so this works
                        // whatever type that property has. If there is no such property, the
                        // default column stays empty.
                        var prop = attr.GetType().GetProperty("Default");
                        string value = String.Empty;
                        if (prop != null)
                            value = prop.GetValue(attr, null).ToString();

                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor ?? "enum value"),
                            attr.Description,
                            HelpFormatter.DefaultValue(value));

                    }
                    else if (attribute is EnumListOptionAttribute)
                    {
                        var attr = pair.Item2 as EnumListOptionAttribute;
                        var prop = attr.GetType().GetProperty("Default");
                        string strList = "";

                        if (prop != null)
                        {
                            // A Default that is not enumerable is treated as an empty list.
                            var list = prop.GetValue(attr, null) as System.Collections.IEnumerable ?? new object[0];
                            foreach (object val in list)
                                strList = strList + val + attr.Delimiter + " ";
                            // Each item was followed by the delimiter and a space, so the trailing
                            // ones are trimmed. With ',' and the items Red and Blue, "Red, Blue, "
                            // becomes "Red, Blue".
                            strList = strList.TrimEnd(attr.Delimiter, ' ');
                        }
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor ?? "enum values"),
                            attr.Description,
                            HelpFormatter.DefaultValue(strList));
                    }
                    else if (attribute is UriOptionAttribute)
                    {
                        var attr = pair.Item2 as UriOptionAttribute;
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor ?? "uri"),
                            attr.Description,
                            HelpFormatter.DefaultValue(attr.Default));
                    }
                    else if (attribute is EmailOptionAttribute)
                    {
                        var attr = pair.Item2 as EmailOptionAttribute;
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor ?? "email"),
                            attr.Description,
                            HelpFormatter.DefaultValue(attr.Default));
                    }
                    else if (attribute is HelpOptionAttribute)
                    {
                        var attr = pair.Item2 as HelpOptionAttribute;
                        cmd.WriteGridRow(
                            HelpFormatter.ArgSwitch(
                                attr.ShortName, attr.FullName, !attr.Required, attr.ValueDescriptor),
                            attr.Description,
                            HelpFormatter.DefaultValue(null));
                    }
            }
        }

        /// <summary>
        /// Prints a notice and returns when there are no sets. Any and the loop each enumerate
        /// argsets, so a deferred sequence from the repository reads the files twice.
        /// </summary>
        internal void ListArgSet(CommandConsole cmd, IEnumerable<ArgumentSetFile> argsets)
        {
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("ARGUMENT SETS:").PopStyle();
            if (argsets == null || !argsets.Any())
            {
                cmd.Indent(3).WriteLine("there are no argument sets saved for this app").Outdent();
                return;
            }

            cmd.SetGrid()
                .AddConstantColumn(3, ' ')
                .AddFixedWidthColumn(36, CommandGrid.TextAlign.Left)
                .AddConstantColumn(1, ' ')
                .AddVariableWidthColumn();

            foreach (ArgumentSetFile argset in argsets)
            {
                cmd.WriteGridRow(argset.Name, argset.Description);
            }
        }

        internal void SaveArgSet(CommandConsole cmd, ArgumentSetFile argset)
        {
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("ARGUMENT SET:").PopStyle();
            // Reports the name the set was saved under.
            cmd.Indent(3).WriteLine("this argument set has been saved as '{0}'", argset.Name).Outdent();
        }

        internal void DeleteArgSet(CommandConsole cmd, ArgumentSetFile argset)
        {
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("ARGUMENT SET:").PopStyle();
            // null means the named set was not found.
            if (argset == null)
            {
                cmd.Indent(3).WriteLine("could not find the argset specified").Outdent();
                return;
            }
            cmd.Indent(3).WriteLine("the argument set '{0}' has been deleted", argset.Name).Outdent();
        }

        internal void ViewArgSet(CommandConsole cmd, ArgumentSetFile argset)
        {
            cmd.PushStyle(ConsoleStyle.Info).WriteLine("ARGUMENT SET:").PopStyle();

            if (argset == null)
            {
                cmd.Indent(3).WriteLine("could not find the argset specified").Outdent();
                return;
            }

            cmd.SetGrid()
                .AddConstantColumn(3, ' ')
                .AddFixedWidthColumn(36, CommandGrid.TextAlign.Left)
                .AddConstantColumn(1, ' ')
                .AddVariableWidthColumn();

            // The name and description come first, then a blank line before the arguments.
            cmd.WriteGridRow(argset.Name, argset.Description)
                .WriteLine();

            // A new grid with a 5-space indent and a single column for the argument lines.
            cmd.SetGrid()
                .AddConstantColumn(5, ' ')
                .AddVariableWidthColumn();

            foreach (KeyValuePair<string, string> pair in argset.ArgumentSet)
            {
                // A "-command" key, matched without regard to case, prints only its value. Every
                // other pair prints as a dash, the key, a space and the value.
                if (String.Equals(pair.Key, "-command", StringComparison.InvariantCultureIgnoreCase))
                    cmd.WriteGridRow(pair.Value);
                else
                    cmd.WriteGridRow(String.Format("-{0} {1}", pair.Key, pair.Value));
            }
        }
    }
}
