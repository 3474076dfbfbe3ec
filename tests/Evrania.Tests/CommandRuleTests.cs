/*
 * Pins down, through xUnit facts, how CommandArguments.Parse checks each option kind declared on
 * AllKinds, and how GetArgSet splits a raw command line into a keyed set. It also covers the
 * string, enum, file-name, help-formatting, console-grid and argument-set-file helpers.
 * ParseRuleTests works through two helpers. Parse adds a valid required string so that one other
 * option can be checked alone. Fault expects the parse to throw and joins the messages it gathered
 * with '|'. HelperRuleTests joins the Console collection because several facts swap Console.Out,
 * which the whole process shares.
 */
using Evrania.Command;
using Evrania.Common;
using Xunit;

namespace Evrania.Tests
{
    /// <summary>
    /// Enum-list option for EvraniaGrid whose constructor sets Default to a single UK entry. An
    /// attribute usage may replace it through a named Default argument, as ListDefaults does, and
    /// the switches help prints whatever Default holds.
    /// </summary>
    public class GridListOptionAttribute : EnumListOptionAttribute, IEnumListOption<EvraniaGrid>
    {
        public GridListOptionAttribute(string shortname, string fullname) : base(shortname, fullname) { Default = new[] { EvraniaGrid.UK }; }

        public EvraniaGrid[] Default { get; set; }
    }

    /// <summary>
    /// Declares one property per option kind so each fact can test one rule. Only Text is required,
    /// so every valid parse must include -s with 3 to 5 characters.
    /// </summary>
    public class AllKinds : CommandArguments
    {
        [StringOption("s", "string", Required = true, MinimumLength = 3, MaximumLength = 5)] public string Text { get; set; }
        /// <summary>
        /// Default 5 is what Number holds when -i is absent, as Integer_WithinRange checks.
        /// </summary>
        [IntegerOption("i", "integer", MinimumValue = 1, MaximumValue = 10, Default = 5)] public int Number { get; set; }
        [BooleanOption("b", "bool")] public bool Flag { get; set; }
        [FileOption("f", "file", MustExist = true)] public FileInfo File { get; set; }
        [DirectoryOption("d", "dir", MustExist = true)] public DirectoryInfo Dir { get; set; }
        /// <summary>
        /// MininumValueCount is the attribute's own spelling. Values are split on ';', so 'a,b'
        /// counts as one value and falls below the minimum of 2.
        /// </summary>
        [ListOption("l", "list", Delimiter = ';', MininumValueCount = 2, MaximumValueCount = 3)] public string[] List { get; set; }
        [RegexOption("r", "regex", Pattern = @"^\d{3}$")] public string Code { get; set; }
        /// <summary>
        /// No default is given here, yet the enum fact expects UK when -g is absent.
        /// </summary>
        [EvraniaGridOption("g", "grid")] public EvraniaGrid Grid { get; set; }
        [GridListOption("gl", "grids")] public EvraniaGrid[] Grids { get; set; }
        /// <summary>
        /// Scheme limits accepted uris to https; an absolute uri with another scheme gets its own
        /// message.
        /// </summary>
        [UriOption("u", "uri", Scheme = "https")] public Uri Address { get; set; }
        [EmailOption("e", "email")] public string Email { get; set; }
    }

    /// <summary>
    /// Three enum-list defaults (empty, two values, and null), used only to check how the switches
    /// help prints a default.
    /// </summary>
    public class ListDefaults : CommandArguments
    {
        [GridListOption("n", "none", Default = new EvraniaGrid[0])] public EvraniaGrid[] None { get; set; }
        [GridListOption("t", "two", Default = new[] { EvraniaGrid.UK, EvraniaGrid.US })] public EvraniaGrid[] Two { get; set; }
        [GridListOption("z", "nil", Default = null)] public EvraniaGrid[] Nil { get; set; }
    }

    /// <summary>How CommandArguments.Parse reads each kind of option, and GetArgSet.</summary>
    public class ParseRuleTests
    {
        /// <summary>
        /// Puts '-s abc' first so the required string is satisfied and the given switches are
        /// checked alone; the second Parse argument is false in every call in this class.
        /// </summary>
        static AllKinds Parse(params string[] args)
        {
            var parsed = new AllKinds();
            parsed.Parse(new[] { "-s", "abc" }.Concat(args).ToArray(), false);
            return parsed;
        }

        /// <summary>
        /// Expects an ArgumentException or subclass whose InnerException is an AggregateException,
        /// and returns every gathered message joined by '|'. Nothing is added to the arguments, so
        /// callers wanting a single fault pass '-s abc' themselves.
        /// </summary>
        static string Fault(params string[] args)
        {
            var ex = Assert.ThrowsAny<ArgumentException>(() => new AllKinds().Parse(args, false));
            return string.Join("|", ((AggregateException)ex.InnerException).InnerExceptions.Select(e => e.Message));
        }

        [Fact]
        public void String_IsRequired_WithinLengthBounds()
        {
            Assert.Equal("abc", Parse().Text);
            // With no arguments only the required check fails; each option message starts with a
            // space before the switch's long name.
            Assert.Equal(" -string is a required argument", Fault());
            Assert.Equal(" -string 'ab' not in required length (3 - 5)", Fault("-s", "ab"));
            Assert.Equal(" -string 'abcdef' not in required length (3 - 5)", Fault("-string", "abcdef"));
            // A bare -s with no value is reported through the minimum length, not as a missing
            // argument.
            Assert.Equal(" -string requires a value with a min length of 3", Fault("-s"));
        }

        [Fact]
        public void Integer_WithinRange()
        {
            Assert.Equal(7, Parse("-i", "7").Number);
            Assert.Equal(5, Parse().Number);
            Assert.Equal(" -integer '11' not in required range (1 - 10)", Fault("-s", "abc", "-i", "11"));
        }

        [Fact]
        public void Boolean_TrueAndFalseWords_NoValueFlips_BadValueRefused()
        {
            // Value words match in any case: 'Yes' reads as true and 'n' as false.
            Assert.True(Parse("-b", "Yes").Flag);
            Assert.False(Parse("-b", "n").Flag);
            // A bare -b with no following value sets the flag to true; with no -b at all it stays
            // false.
            Assert.True(Parse("-b").Flag);
            Assert.False(Parse().Flag);
            // This message carries no ' -bool' prefix, unlike the per-option faults.
            Assert.Equal("unrecognized switch argument 'maybe'", Fault("-s", "abc", "-b", "maybe"));
        }

        [Fact]
        public void FileAndDirectory_MustExist()
        {
            // GetTempFileName creates the file on disk, so the MustExist check passes.
            string file = Path.GetTempFileName();
            Assert.Equal(file, Parse("-f", file).File.FullName);
            // '.' resolves against the current directory, so FullName equals
            // Environment.CurrentDirectory.
            Assert.Equal(Environment.CurrentDirectory, Parse("-d", ".").Dir.FullName);
            Assert.Equal(" -file requires that the file '/no/such.txt' exists", Fault("-s", "abc", "-f", "/no/such.txt"));
            Assert.Equal(" -dir requires that the directory '/no/such' exists", Fault("-s", "abc", "-d", "/no/such"));
        }

        [Fact]
        public void List_SplitsOnItsDelimiter_WithinCountBounds()
        {
            // The words after -l are joined with spaces into 'a; b c ;d', then split on ';'. That
            // gives 'a', ' b c ' and 'd', and the expected 'b c' shows each piece is trimmed.
            Assert.Equal(new[] { "a", "b c", "d" }, Parse("-l", "a;", "b", "c", ";d").List);
            // A bare -l yields an empty array, with no count fault, even though the minimum is 2.
            Assert.Empty(Parse("-l").List);
            // 'a,b' stays one value because the delimiter is ';', and a count of 1 is under the
            // minimum.
            Assert.Equal(" -list requires min 2 or max 3 values", Fault("-s", "abc", "-l", "a,b"));
        }

        [Fact]
        public void Regex_MustMatchThePattern()
        {
            Assert.Equal("123", Parse("-r", "123").Code);
            // The backslash is doubled only in the C# literal; the message quotes the pattern as
            // declared.
            Assert.Equal(" -regex '12a' does not match specified pattern '^\\d{3}$'", Fault("-s", "abc", "-r", "12a"));
        }

        [Fact]
        public void EnumAndEnumList_AnyCase_UnknownRefused()
        {
            Assert.Equal(EvraniaGrid.UK, Parse().Grid);
            Assert.Equal(EvraniaGrid.US, Parse("-g", "us").Grid);
            // Names match in any case ('za', 'Je'), the list is split on ',', and the given order
            // is kept.
            Assert.Equal(new[] { EvraniaGrid.ZA, EvraniaGrid.JE }, Parse("-gl", "za,Je").Grids);
            // Without -gl the attribute's constructor default of UK is used.
            Assert.Equal(new[] { EvraniaGrid.UK }, Parse().Grids);
            Assert.Equal(" -grid 'xx' does not exist in 'enum value'", Fault("-s", "abc", "-g", "xx"));
            // One unknown name fails the whole list, even after a valid one.
            Assert.Equal(" -grids 'xx' does not exist in 'enum value'", Fault("-s", "abc", "-gl", "uk,xx"));
        }

        [Fact]
        public void Uri_MustBeAbsolute_WithTheScheme()
        {
            Assert.Equal(new Uri("https://mail.example.com/ews"), Parse("-u", "https://mail.example.com/ews").Address);
            Assert.Equal(" -uri 'http://mail.example.com' is not a valid https uri", Fault("-s", "abc", "-u", "http://mail.example.com"));
            // A relative value such as 'mail' gets the plain message with no scheme named.
            Assert.Equal(" -uri 'mail' is not a valid uri", Fault("-s", "abc", "-u", "mail"));
        }

        [Fact]
        public void Email_MustLookLikeAnAddress()
        {
            Assert.Equal("a.b@example.com", Parse("-e", "a.b@example.com").Email);
            // A domain with no dot is refused here, while a dotted one is accepted.
            Assert.Equal(" -email 'a@localhost' is not a valid email address", Fault("-s", "abc", "-e", "a@localhost"));
        }

        [Fact]
        public void HelpSwitch_SkipsValidation_AndFaultsAreGatheredIntoOne()
        {
            var help = new AllKinds();
            // -? sets ShowHelp and the parse does not throw, even though the required -s is
            // missing.
            help.Parse(new[] { "-?" }, false);
            Assert.True(help.ShowHelp);
            // All three faults come back in one exception, joined in the order string, integer,
            // regex.
            Assert.Equal(" -string is a required argument| -integer '0' not in required range (1 - 10)| -regex 'x' does not match specified pattern '^\\d{3}$'",
                Fault("-i", "0", "-r", "x"));
        }

        [Fact]
        public void GetArgSet_TakesTheCommandWord_JoinsWords_MarksRepeats()
        {
            // The first word has no dash, so it is stored under '-command'. One leading '-' is
            // dropped from each switch ('-f' becomes 'f', '--quiet' becomes '-quiet'). Following
            // words are joined by a space, and a switch with no value maps to null. A repeated
            // switch keeps its first value under its name and the next under a '$'-prefixed key.
            var set = CommandArguments.GetArgSet(new[] { "Prep-Mailbox", "-f", "Two", "Words", "--quiet", "-m", "a", "-m", "b" });
            Assert.Equal("Prep-Mailbox", set["-command"]);
            Assert.Equal("Two Words", set["f"]);
            Assert.Null(set["-quiet"]);
            Assert.Equal("a", set["m"]);
            Assert.Equal("b", set["$m"]);
        }
    }

    /// <summary>
    /// Shares the Console collection with ControlTests, so redirects of the console here do not run
    /// alongside theirs.
    /// </summary>
    [Collection(nameof(Console))]
    public class HelperRuleTests
    {
        [Fact]
        public void StringExtensions()
        {
            // After cuts at the first ':' and Before at the last, giving 'b:c' and 'a:b'; both
            // return null when the separator is absent.
            Assert.Equal("b:c", "a:b:c".After(":"));
            Assert.Null("abc".After(":"));
            Assert.Equal("a:b", "a:b:c".Before(":"));
            Assert.Null("abc".Before(":"));
            // BetweenFurthest spans the first '[' to the last ']', and BetweenNearest stops at the
            // first ']'. A ']' that comes before '[' gives null.
            Assert.Equal("b] [c", "[b] [c]".BetweenFurthest("[", "]"));
            Assert.Equal("b", "[b] [c]".BetweenNearest("[", "]"));
            Assert.Null("]b[".BetweenFurthest("[", "]"));
            // BetweenEach collects each closed pair and drops the unclosed '[d'.
            Assert.Equal(new[] { "b", "c" }, "[b] [c] [d".BetweenEach("[", "]"));
            // EllipsisTrim(10) keeps 7 characters and adds '...' for 10 in total; text already
            // within 10 is returned unchanged.
            Assert.Equal("abcdefg...", "abcdefghijklm".EllipsisTrim(10));
            Assert.Equal("abc", "abc".EllipsisTrim(10));
            // The array overload is true when any one of the strings occurs.
            Assert.True("graymail".Contains(new[] { "x", "ray" }));
            Assert.False("graymail".Contains(new[] { "x" }));
            // An empty receiver throws ArgumentNullException instead of returning null.
            Assert.Throws<ArgumentNullException>(() => "".After(":"));
        }

        [Fact]
        public void EnumUtils_MatchNamesInAnyCase_FallBackOtherwise()
        {
            // Input is trimmed and matched by name in any case; numeric text and an empty string
            // fall back to the default.
            Assert.Equal(AuthenticationType.Domain, EnumUtils.ParseEnum(" DOMAIN ", AuthenticationType.Cloud));
            Assert.Equal(AuthenticationType.Cloud, EnumUtils.ParseEnum("1", AuthenticationType.Cloud));
            Assert.Equal(AuthenticationType.Cloud, EnumUtils.ParseEnum("", AuthenticationType.Cloud));
            // The Type overload takes its fallback as a name, so both whitespace and the unknown
            // 'nz' return UK.
            Assert.Equal(EvraniaGrid.AU, EnumUtils.ParseEnum("au", typeof(EvraniaGrid), "UK"));
            Assert.Equal(EvraniaGrid.UK, EnumUtils.ParseEnum(" ", typeof(EvraniaGrid), "UK"));
            Assert.Equal(EvraniaGrid.UK, EnumUtils.ParseEnum("nz", typeof(EvraniaGrid), "UK"));
            Assert.True(EnumUtils.IsEnumValue<EvraniaGrid>("za"));
            Assert.False(EnumUtils.IsEnumValue("nz", typeof(EvraniaGrid)));
            // IsEnumValue throws on whitespace instead of returning false.
            Assert.Throws<ArgumentNullException>(() => EnumUtils.IsEnumValue<EvraniaGrid>(" "));
            // T is inferred as int from the literal 0, and the call throws ArgumentException.
            Assert.Throws<ArgumentException>(() => EnumUtils.ParseEnum("1", 0));
        }

        [Fact]
        public void FileSystemUtils_EncodeAndDecode()
        {
            // '/' and ':' become '%' plus two uppercase hex digits. A trailing '%' without two
            // digits decodes unchanged, and '50%off' survives an encode and decode.
            Assert.Equal("a%2Fb", "a/b".FileNameEncode());
            Assert.Equal("a/b:c", FileSystemUtils.FileNameDecode("a%2Fb%3Ac"));
            Assert.Equal("ab%", FileSystemUtils.FileNameDecode("ab%"));
            Assert.Equal("50%off", FileSystemUtils.FileNameDecode("50%off".FileNameEncode()));
        }

        [Fact]
        public void HelpFormatter_SwitchAndDefault()
        {
            // Passing true wraps the switch in brackets, and a null long name leaves just ' -u'. A
            // value hint starting with '?' becomes an optional '[<...>]' value. The long name gets
            // one '-' added, so '-quiet' prints as '--quiet'.
            Assert.Equal("[-f | -file <path>]", HelpFormatter.ArgSwitch("f", "file", true, "path"));
            Assert.Equal(" -u <Username>", HelpFormatter.ArgSwitch("u", null, false, "Username"));
            Assert.Equal("[--quiet [<true | false>]]", HelpFormatter.ArgSwitch(null, "-quiet", true, "?true | false"));
            Assert.Equal("(default: Inbox)", HelpFormatter.DefaultValue("Inbox"));
            // A null default yields empty text, not '(default: )'.
            Assert.Equal("", HelpFormatter.DefaultValue(null));
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter around the call, restores it in finally even if
        /// write throws, and returns all text written.
        /// </summary>
        static string Capture(Action write)
        {
            var output = new StringWriter();
            var oldOut = Console.Out;
            try
            {
                Console.SetOut(output);
                write();
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        [Fact]
        public void SwitchesHelp_EnumListDefault_EmptyShowsNone_OthersJoined()
        {
            // RetrievePropertyList gathers the ListDefaults properties with their attributes, and
            // SwitchesHelp writes one row per switch; each row is then found by its long name.
            string[] rows = Capture(() => new CommandAnnouncer().SwitchesHelp(new CommandConsole(), ReflectionUtil.RetrievePropertyList<ArgumentAttributeBase>(new ListDefaults()), false)).Split('\n');
            // The empty and null defaults print no '(default: ...)' text, while the two-value
            // default is joined with ', '.
            Assert.Equal("[-n | -none <enum values>]", rows.Single(r => r.Contains("-none")).Trim());
            Assert.Equal("[-z | -nil <enum values>]", rows.Single(r => r.Contains("-nil")).Trim());
            Assert.EndsWith("(default: UK, US)", rows.Single(r => r.Contains("-two")).TrimEnd());
        }

        [Fact]
        public void WriteFixed_WritesBracesAsText()
        {
            // The braces stay literal, so the text is not used as a format string, and it is
            // padded on the right to width 8.
            Assert.Equal("a{b}    ", Capture(() => new CommandConsole().WriteFixed(8, "a{b}")));
        }

        [Fact]
        public void CommandGrid_CutsLongValues_Aligns_AndLeavesNoRoomEmpty()
        {
            // An 80-column grid: a 2-character '>' constant, three 10-wide columns aligned left,
            // right and center, then a variable column for the rest.
            var grid = new CommandGrid(80, 80)
                .AddConstantColumn(2, '>')
                .AddFixedWidthColumn(10, CommandGrid.TextAlign.Left)
                .AddFixedWidthColumn(10, CommandGrid.TextAlign.Right)
                .AddFixedWidthColumn(10, CommandGrid.TextAlign.Center)
                .AddVariableWidthColumn();
            // 'abcdefghijklm' is cut to 'abcdefg...' (10 characters). Right-aligned 'abc' is 7
            // spaces then 'abc', and centered 'abc' is 3 spaces, 'abc', 4 spaces.
            Assert.Equal(">>abcdefg...       abc   abc    rest of it", grid.Row("abcdefghijklm", "abc", "abc", "rest of it"));
            // With no values the fixed columns are still padded, giving 30 spaces, and the
            // variable column adds nothing.
            Assert.Equal(">>" + new string(' ', 30), grid.Row());

            // The columns ask for more than 80 characters, and the row stops at 80: 75 for 'x',
            // the constant cut to '0123', 'y' with no padding, and nothing for the final constant.
            var full = new CommandGrid(80, 80).AddFixedWidthColumn(75).AddConstantColumn("0123456789").AddFixedWidthColumn(10).AddConstantColumn(1);
            Assert.Equal("x".PadRight(75) + "0123" + "y" + "", full.Row("x", "y"));
            // A value wider than a 2-wide column is cut to 'ab' with no ellipsis.
            Assert.Equal("ab", new CommandGrid(80, 80).AddFixedWidthColumn(2).Row("abcd"));
        }

        [Fact]
        public void ArgumentSetFile_SaveAndLoadRoundTrip()
        {
            var dir = Directory.CreateTempSubdirectory();
            // Keys follow GetArgSet's form: '-command' holds the command word, and a null value
            // marks a switch with no value.
            var set = new Dictionary<string, string> { ["-command"] = "Prep-Mailbox", ["m"] = "a@x.com,b@y.com", ["u"] = null };
            ArgumentSetFile.Save(dir, "my/set", "both boxes", set);
            // The set name is file-name encoded, so 'my/set' is stored as 'my%2Fset.args'.
            Assert.True(File.Exists(Path.Combine(dir.FullName, "my%2Fset.args")));
            Assert.True(ArgumentSetFile.Exists(dir, "my/set"));

            var loaded = ArgumentSetFile.Load(dir, "my/set");
            Assert.Equal("my/set", loaded.Name);
            Assert.Equal("both boxes", loaded.Description);
            // Each key gains a '-' prefix, so '-command' becomes '--command', and the null value
            // adds no word after '-u'.
            Assert.Equal(new[] { "--command", "Prep-Mailbox", "-m", "a@x.com,b@y.com", "-u" }, loaded.Args);
            // Loading a name that was never saved throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => ArgumentSetFile.Load(dir, "other"));
        }
    }
}
