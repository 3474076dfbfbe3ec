/*
 * Renders an embedded help text to the console line by line, turning bracket tags into styles and
 * inserted names. Show opens the resource named by HelpFile from the entry assembly and hands a
 * reader to ShowFile, which writes a break and then passes each line to ShowLine. ShowLine has
 * HelpLine split the line into text and tag segments, writes the text, expands the [app/] and
 * [command/] inserts, and pushes a style for each known opening tag and pops one for each known
 * closing tag. Styles therefore nest like a stack on the shared CommandConsole. Any failure while
 * loading or reading is printed as a build error, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Evrania.Command
{
    class CommandHelp
    {
        /// <summary>
        /// Splits one help line into text and tag segments, kept in source order.
        /// </summary>
        private class HelpLine
        {
            public HelpLine(string line)
            {
                this.Segments = Parse(line);
            }

            public IEnumerable<HelpLineSegment> Segments { get; private set; }

            /// <summary>
            /// Walks the regex matches from left to right. For each match it adds the text before
            /// it, then the match itself, and at the end any text after the last match. Example:
            /// "Run [app/] [info]now[/info]" gives "Run ", "[app/]", " ", "[info]", "now",
            /// "[/info]". An empty line yields one empty text segment, so ShowLine still ends it
            /// with a Break.
            /// </summary>
            private IEnumerable<HelpLineSegment> Parse(string line)
            {
                var segments = new List<HelpLineSegment>();
                var position = 0;

                var match = Regex.Match(line, TokenExpression);

                while (true)
                {
                    if (match.Success)
                    {
                        if (position < match.Index)
                        {
                            segments.Add(new HelpLineSegment(line.Substring(position, match.Index - position)));
                            position = match.Index;
                        }

                        segments.Add(new HelpLineSegment(match.Value));
                        position += match.Length;

                        match = match.NextMatch();
                    }
                    else
                    {
                        segments.Add(new HelpLineSegment(line.Substring(position)));
                        position = line.Length;
                    }

                    // Stops once the whole line is used up, so a line that ends with a tag gets no
                    // empty trailing segment.
                    if (position < line.Length)
                        continue;

                    break;
                }

                return segments;
            }

            /// <summary>
            /// A tag is lowercase letters in brackets, with an optional leading slash for a close
            /// and an optional trailing slash for an insert. Uppercase letters, digits or spaces
            /// inside the brackets leave it as plain text.
            /// </summary>
            static string TokenExpression = @"\[/?[a-z]+/?\]";
        }

        private class HelpLineSegment
        {
            public HelpLineSegment(string content)
            {
                this.Content = content;
            }

            public string Content { get; set; }

            /// <summary>
            /// The tag name with brackets and slashes stripped: "[info]", "[/info]" and "[app/]"
            /// give "info", "info" and "app". It is null for plain text.
            /// </summary>
            public string Markup
            {
                get { return this.IsMarkup ? this.Content.Replace("[", "").Replace("]", "").Replace("/", "") : null; }
            }

            public bool IsMarkup
            {
                get { return this.Content.StartsWith("[") && this.Content.EndsWith("]"); }
            }
            public bool IsInsert
            {
                get { return this.IsMarkup ? this.Content.EndsWith("/]") : false; }
            }
            /// <summary>
            /// Also true for plain text; ShowLine tests IsMarkup first, so only real tags reach
            /// this test.
            /// </summary>
            public bool IsOpen
            {
                get { return !this.IsInsert && !this.IsClose; }
            }
            /// <summary>
            /// An insert wins over a close, so "[/x/]" counts as an insert and not as a close.
            /// </summary>
            public bool IsClose
            {
                get { return this.IsInsert ? false : this.Content.StartsWith("[/"); }
            }
        }

        // for command apps...
        internal CommandHelp(CommandConsole cmd, CommandApplicationType appType, ApplicationInfo appInfo)
        {
            Cmd = cmd;
            AppType = appType;
            AppInfo = appInfo;
            // The resource name comes from the application type and must name an embedded resource
            // of the entry assembly.
            HelpFile = appType.HelpFile;
        }

        // for command control...
        internal CommandHelp(CommandConsole cmd, ApplicationInfo appInfo, string helpfile)
        {
            Cmd = cmd;
            // The control form has no application type, so AppType stays null and HelpFile comes
            // from the caller.
            AppType = null;
            AppInfo = appInfo;
            HelpFile = helpfile;
        }
        
        private CommandConsole Cmd { get; set; }
        private CommandApplicationType AppType { get; set; }
        private ApplicationInfo AppInfo { get; set; }
        private string HelpFile { get; set; }

        internal void Show()
        {
            try
            {
                var assembly = Assembly.GetEntryAssembly();
                // A missing resource ends up in the catch as well: the null stream makes the
                // StreamReader constructor throw, and its message is printed.
                using (var stream = assembly.GetManifestResourceStream(HelpFile))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        ShowFile(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Cmd
                    .PushStyle(ConsoleStyle.Info).WriteLine("ERROR IN BUILD:").PopStyle()
                    .PushStyle(ConsoleStyle.Error).Indent(3).WriteLine("Failed to load Helpfile: {0}", ex.Message).Outdent().PopStyle()
                    ;
            }
        }

        private void ShowFile(StreamReader reader)
        {
            this.Cmd.Break();
            while(!reader.EndOfStream)
            {
                var line = reader.ReadLine();
                ShowLine(line);
            }
        }

        /// <summary>
        /// The style tags: an opening tag pushes its style and its closing tag pops one.
        /// </summary>
        private static readonly Dictionary<string, ConsoleStyle> Styles = new Dictionary<string, ConsoleStyle>
        {
            { "info", ConsoleStyle.Info },
            { "warn", ConsoleStyle.Warn },
            { "error", ConsoleStyle.Error },
            { "matrix", ConsoleStyle.Matrix },
            { "example", ConsoleStyle.Example },
        };

        /// <summary>
        /// Tag names not listed in Styles or as inserts produce no output. An unknown opening tag
        /// pushes nothing, and its closing tag pops nothing.
        /// </summary>
        private void ShowLine(string line)
        {
            var helpline = new HelpLine(line);
            foreach (var segment in helpline.Segments)
            {
                if (segment.IsMarkup)
                {
                    if (segment.IsInsert)
                    {
                        if (segment.Markup == "app")
                        {
                            this.Cmd.Write(AppInfo.Executable);
                        }
                        else if (segment.Markup == "command")
                        {
                            this.Cmd.Write(AppType.InvokeCommand);
                        }
                    }
                    else if (segment.IsOpen)
                    {
                        ConsoleStyle style;
                        if (Styles.TryGetValue(segment.Markup, out style))
                            this.Cmd.PushStyle(style);
                    }
                    else if (segment.IsClose)
                    {
                        if (Styles.ContainsKey(segment.Markup))
                            this.Cmd.PopStyle();
                    }
                }
                else
                {
                    this.Cmd.Write(segment.Content);
                }
            }
            // Each source line ends with exactly one console break, after all of its segments.
            this.Cmd.Break();
        }
    }
}
