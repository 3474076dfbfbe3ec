/*
 * Provides console plumbing for a command-line program. It has attributes that declare string and
 * URI options with defaults, and interfaces for a runnable application and for enum-valued
 * options. A fluent CommandConsole writes plain, coloured, indented, fixed-width, grid and
 * progress output, and reads lines and masked passwords. CommandConsole shares state across calls:
 * a colour stack that each styled write pushes and pops around its text, an indent stack whose
 * total the text-taking line methods print first, and progress settings that SetProgressBar must
 * store before Progress redraws in place. Fixed-width output relies on EllipsisTrim, which sits
 * beside substring and XML attribute helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Xml.Linq;

using Evrania.Common;

namespace Evrania.Command
{
    //REGION: Declarative options syntax.
    #region Declarative options syntax

    [AttributeUsage( AttributeTargets.Property, AllowMultiple = false, Inherited = true )]
    public class StringOptionAttribute : ArgumentAttributeBase
    {
        /// <summary>
        /// Default starts as an empty string rather than null; MinimumLength and MaximumLength stay
        /// at zero unless set where the attribute is applied.
        /// </summary>
        public StringOptionAttribute( string shortname, string fullname )
            : base( shortname, fullname ) { Default = string.Empty; }

        public string Default { get; set; }

        public int MinimumLength { get; set; }

        public int MaximumLength { get; set; }
    }

    [AttributeUsage( AttributeTargets.Property, AllowMultiple = false, Inherited = true )]
    public class UriOptionAttribute : ArgumentAttributeBase
    {
        /// <summary>
        /// Both Default and Scheme start as empty strings, so an unset Scheme reads as empty rather
        /// than null.
        /// </summary>
        public UriOptionAttribute( string shortname, string fullname )
            : base( shortname, fullname ) {
            Default = string.Empty;
            Scheme = string.Empty;
        }

        public string Default { get; set; }

        public string Scheme { get; set; }
    }

    #endregion
    //ENDREGION

    ///////////////
    // Constants //
    ///////////////
    #region Constants

    #region Configuration Set Identifiers

    enum ArgumentSetAction { None, Load, Save, List, View, Delete, Import, Export }
    
    #endregion

    #endregion

    ///////////////////////////////
    // NO TOUCH: SYSTEM INTERNAL //
    ///////////////////////////////
    //REGION: System Internal.
    #region System Internal

    public interface IExecutingApplication
    {
        /// <summary>
        /// Takes the raw command-line arguments and hands an int result back to the caller.
        /// </summary>
        int Run( string[] args );
    }

    #endregion
    //ENDREGION

    ////////////////
    // ENUM TOOLS //
    ////////////////
    #region Enum Support

    public interface IEnumOption<T> where T : struct, IConvertible
    {
        /// <summary>
        /// The struct and IConvertible constraints limit T to value types such as enums, and
        /// Default holds a single value of that type.
        /// </summary>
        T Default { get; set; }
    }

    public interface IEnumListOption<T> where T : struct, IConvertible
    {
        /// <summary>
        /// The list form holds its default as an array of T rather than a single value.
        /// </summary>
        T[] Default { get; set; }
    }

    #endregion

    ///////////////////////
    // Console Extension //
    ///////////////////////
    #region Console Extension

    public struct ConsoleStyle
    {
        /// <summary>
        /// Each preset builds a fresh value on every read, and all five use a black background, so
        /// only the foreground colour tells them apart.
        /// </summary>
        public static ConsoleStyle Error { get { return new ConsoleStyle { ForeColour = ConsoleColor.Red, BackColour = ConsoleColor.Black }; } }

        public static ConsoleStyle Warn { get { return new ConsoleStyle { ForeColour = ConsoleColor.Magenta, BackColour = ConsoleColor.Black }; } }

        public static ConsoleStyle Info { get { return new ConsoleStyle { ForeColour = ConsoleColor.Yellow, BackColour = ConsoleColor.Black }; } }

        public static ConsoleStyle Matrix { get { return new ConsoleStyle { ForeColour = ConsoleColor.Green, BackColour = ConsoleColor.Black }; } }

        public static ConsoleStyle Example { get { return new ConsoleStyle { ForeColour = ConsoleColor.Gray, BackColour = ConsoleColor.Black }; } }

        public ConsoleColor ForeColour { get; set; }

        public ConsoleColor BackColour { get; set; }
    }

    public class CommandConsole
    {
        /// <summary>
        /// Both stacks start empty and a grid is created at once from the current window and buffer
        /// widths, so WriteGridRow works without a prior SetGrid call.
        /// </summary>
        public CommandConsole()
        {
            c_style_stack = new Stack<ConsoleStyle>();
            c_indent_stack = new Stack<int>();
            c_grid = new CommandGrid( Console.WindowWidth, Console.BufferWidth );
        }

        public CommandConsole Break()
        {
            Console.WriteLine();

            return this;
        }

        /// <summary>
        /// Like Break, the no-argument line methods emit a bare newline and never write the indent.
        /// </summary>
        public CommandConsole WriteLine()
        {
            return this.Break();
        }
        
        /// <summary>
        /// The Write overloads print at the cursor with no indent; only the line overloads that
        /// take text call Indenture first, so text written mid-line is not shifted.
        /// </summary>
        public CommandConsole Write( string value )
        {
            Console.Write( value );

            return this;
        }

        public CommandConsole WriteLine( string value )
        {
            Indenture(); Console.WriteLine( value );

            return this;
        }

        public CommandConsole Write( string value, params object[] arg )
        {
            Console.Write( value, arg );

            return this;
        }

        public CommandConsole WriteLine( string value, params object[] arg )
        {
            Indenture(); Console.WriteLine( value, arg );

            return this;
        }

        public CommandConsole Write( object value )
        {
            Console.Write( value );

            return this;
        }

        public CommandConsole WriteLine( object value )
        {
            Indenture(); Console.WriteLine( value );

            return this;
        }

        public CommandConsole WriteIf( bool condition, string value )
        {
            if( condition ) Console.Write( value );

            return this;
        }

        public CommandConsole WriteLineIf( bool condition, string value )
        {
            if( condition ) { Indenture(); Console.WriteLine( value ); }

            return this;
        }

        /// <summary>
        /// Each value gets its own indent and newline, so a multi-line block lines up with the
        /// current indent.
        /// </summary>
        public CommandConsole WriteLines( IEnumerable<string> values )
        {
            foreach( var value in values )
            {
                Indenture(); Console.WriteLine( value );
            }

            return this;
        }

        public CommandConsole WriteFixed( int width, string value )
        {
            return WriteFixed( width, ' ', value );
        }

        /// <summary>
        /// Pads to width, then cuts to exactly width, so long text is truncated with no ellipsis:
        /// width 5 turns "abcdefgh" into "abcde" and "ab" into "ab" plus three pad characters.
        /// </summary>
        public CommandConsole WriteFixed( int width, char pad, string value )
        {
            Console.Write(
                value
                    .PadRight( width, pad )
                        .Substring( 0, width )
                    );

            return this;
        }

        public CommandConsole WriteFixed( int width, object value )
        {
            return WriteFixed( width, ' ', value );
        }

        /// <summary>
        /// Unlike the string overload, this trims with an ellipsis before padding, so width 5 turns
        /// "abcdefgh" into "ab...". Text longer than a width below 3 makes EllipsisTrim throw.
        /// </summary>
        public CommandConsole WriteFixed( int width, char pad, object value )
        {
            Console.Write(
                value.ToString()
                    .EllipsisTrim( width )
                        .PadRight( width, pad )
                    );

            return this;
        }

        public CommandConsole WriteFixed( int width, string value, params object[] args )
        {
            return WriteFixed( width, ' ', value, args );
        }

        /// <summary>
        /// The format arguments are applied first, so the width limit counts the expanded text, not
        /// the format pattern.
        /// </summary>
        public CommandConsole WriteFixed( int width, char pad, string value, params object[] args )
        {
            Console.Write(
                string.Format( value, args )
                    .EllipsisTrim( width )
                        .PadRight( width, pad )
                    );

            return this;
        }

        public CommandConsole InfoLine()
        {
            return this.Break();
        }

        public CommandConsole Info( string value )
        {
            PushStyle( ConsoleStyle.Info ); Console.Write( value ); PopStyle();

            return this;
        }

        /// <summary>
        /// Indent spaces are written before PushStyle, so they keep the current colours, while the
        /// text and its newline use the Info colours until PopStyle restores the saved pair. The
        /// Warn and Error line methods follow the same order.
        /// </summary>
        public CommandConsole InfoLine( string value )
        {
            Indenture(); PushStyle( ConsoleStyle.Info ); Console.WriteLine( value ); PopStyle();

            return this;
        }

        public CommandConsole Info( string value, params object[] arg )
        {
            PushStyle( ConsoleStyle.Info ); Console.Write( value, arg ); PopStyle();

            return this;
        }

        public CommandConsole InfoLine( string value, params object[] arg )
        {
            Indenture(); PushStyle( ConsoleStyle.Info ); Console.WriteLine( value, arg ); PopStyle();

            return this;
        }

        public CommandConsole Info( object value )
        {
            PushStyle( ConsoleStyle.Info ); Console.Write( value ); PopStyle();

            return this;
        }

        public CommandConsole InfoLine( object value )
        {
            Indenture(); PushStyle( ConsoleStyle.Info ); Console.WriteLine( value ); PopStyle();

            return this;
        }

        /// <summary>
        /// The style is pushed and popped only when condition is true, so a false condition leaves
        /// both the output and the style stack untouched.
        /// </summary>
        public CommandConsole InfoIf( bool condition, string value )
        {
            if( condition ) { PushStyle( ConsoleStyle.Info ); Console.Write( value ); PopStyle(); }

            return this;
        }

        public CommandConsole InfoLineIf( bool condition, string value )
        {
            if( condition ) { Indenture(); PushStyle( ConsoleStyle.Info ); Console.WriteLine( value ); PopStyle(); }

            return this;
        }

        /// <summary>
        /// Style is pushed and popped once per line, so each line's indent is written in the
        /// surrounding colours.
        /// </summary>
        public CommandConsole InfoLines( IEnumerable<string> values )
        {
            foreach( var value in values )
            {
                Indenture(); PushStyle( ConsoleStyle.Info ); Console.WriteLine( value ); PopStyle();
            }

            return this;
        }

        public CommandConsole WarnLine()
        {
            return this.Break();
        }

        public CommandConsole Warn( string value )
        {
            PushStyle( ConsoleStyle.Warn ); Console.Write( value ); PopStyle();

            return this;
        }

        public CommandConsole WarnLine( string value )
        {
            Indenture(); PushStyle( ConsoleStyle.Warn ); Console.WriteLine( value ); PopStyle();

            return this;
        }

        public CommandConsole Warn( string value, params object[] arg )
        {
            PushStyle( ConsoleStyle.Warn ); Console.Write( value, arg ); PopStyle();

            return this;
        }

        public CommandConsole WarnLine( string value, params object[] arg )
        {
            Indenture(); PushStyle( ConsoleStyle.Warn ); Console.WriteLine( value, arg ); PopStyle();

            return this;
        }

        public CommandConsole Warn( object value )
        {
            PushStyle( ConsoleStyle.Warn ); Console.Write( value ); PopStyle();

            return this;
        }

        public CommandConsole WarnLine( object value )
        {
            Indenture(); PushStyle( ConsoleStyle.Warn ); Console.WriteLine( value ); PopStyle();

            return this;
        }

        public CommandConsole WarnIf( bool condition, string value )
        {
            if( condition ) { PushStyle( ConsoleStyle.Warn ); Console.Write( value ); PopStyle(); }

            return this;
        }

        public CommandConsole WarnLineIf( bool condition, string value )
        {
            if( condition ) { Indenture(); PushStyle( ConsoleStyle.Warn ); Console.WriteLine( value ); PopStyle(); }

            return this;
        }

        public CommandConsole WarnLines( IEnumerable<string> values )
        {
            foreach( var value in values )
            {
                Indenture(); PushStyle( ConsoleStyle.Warn ); Console.WriteLine( value ); PopStyle();
            }

            return this;
        }

        public CommandConsole ErrorLine()
        {
            return this.Break();
        }

        public CommandConsole Error( string value )
        {
            PushStyle( ConsoleStyle.Error ); Console.Write( value ); PopStyle();

            return this;
        }

        public CommandConsole ErrorLine( string value )
        {
            Indenture(); PushStyle( ConsoleStyle.Error ); Console.WriteLine( value ); PopStyle();

            return this;
        }

        public CommandConsole Error( string value, params object[] arg )
        {
            PushStyle( ConsoleStyle.Error ); Console.Write( value, arg ); PopStyle();

            return this;
        }

        public CommandConsole ErrorLine( string value, params object[] arg )
        {
            Indenture(); PushStyle( ConsoleStyle.Error ); Console.WriteLine( value, arg ); PopStyle();

            return this;
        }

        public CommandConsole Error( object value )
        {
            PushStyle( ConsoleStyle.Error ); Console.Write( value ); PopStyle();

            return this;
        }

        public CommandConsole ErrorLine( object value )
        {
            Indenture(); PushStyle( ConsoleStyle.Error ); Console.WriteLine( value ); PopStyle();

            return this;
        }

        public CommandConsole ErrorIf( bool condition, string value )
        {
            if( condition ) { PushStyle( ConsoleStyle.Error ); Console.Write( value ); PopStyle(); }

            return this;
        }

        public CommandConsole ErrorLineIf( bool condition, string value )
        {
            if( condition ) { Indenture(); PushStyle( ConsoleStyle.Error ); Console.WriteLine( value ); PopStyle(); }

            return this;
        }

        public CommandConsole ErrorLines( IEnumerable<string> values )
        {
            foreach( var value in values )
            {
                Indenture(); PushStyle( ConsoleStyle.Error ); Console.WriteLine( value ); PopStyle();
            }

            return this;
        }

        /// <summary>
        /// Saves the console's actual current colours, not the requested style, so PopStyle returns
        /// to whatever was showing before, including colours set directly through SetStyle or
        /// Console.
        /// </summary>
        public CommandConsole PushStyle( ConsoleStyle style )
        {
            c_style_stack.Push(
                new ConsoleStyle
                {
                    ForeColour = Console.ForegroundColor,
                    BackColour = Console.BackgroundColor
                } );

            SetStyle( style );

            return this;
        }

        public CommandConsole PopStyle()
        {
            // Each PopStyle must match an earlier PushStyle; popping the empty stack throws
            // InvalidOperationException.
            ConsoleStyle style = c_style_stack.Pop();

            SetStyle( style );
            
            return this;
        }
        
        /// <summary>
        /// Changes colours without touching the stack, so a later PopStyle still restores what was
        /// saved at the last push.
        /// </summary>
        public CommandConsole SetStyle( ConsoleStyle style )
        {
            Console.ForegroundColor = style.ForeColour;
            Console.BackgroundColor = style.BackColour;
            
            return this;
        }

        public CommandConsole Spin()
        {
            // c_spin_state cycles through 0 to 3, giving -, \, |, / on successive calls before
            // starting over.
            switch( c_spin_state )
            {
                case 0:
                    Console.Write( "-" );
                    break;

                case 1:
                    Console.Write( @"\" );
                    break;

                case 2:
                    Console.Write( "|" );
                    break;

                case 3:
                    Console.Write( "/" );
                    break;
            }

            // Moving back one column makes the next Spin overwrite this character, so the spinner
            // animates in a single cell.
            Console.CursorLeft--;

            c_spin_state++; // next
            
            if( c_spin_state > 3 ) c_spin_state = 0;
            
            return this;
        }
        
        /// <summary>
        /// indicator fills the completed part and invercator the remainder, with opener and closer
        /// bracketing the bar.
        /// </summary>
        public CommandConsole SetProgressBar( int width, char indicator = '#', char opener = '[', char closer = ']', char invercator = ' ' )
        {
            c_progress_width = width;

            c_progress_indicator = indicator;

            c_progress_open = opener;

            c_progress_close = closer;

            c_progress_invercator = invercator;
            
            // Draws an empty bar at once; the bar takes width + 2 columns, counting the opener and
            // closer.
            Indenture(); DrawProgressBar( c_progress_width, 0f);

            return this;
        }

        public CommandConsole Progress( float complete )
        {
            // Steps back over the whole bar, width plus opener and closer, to redraw it in place,
            // so nothing may be written after the bar between calls and the bar must stay on the
            // current line.
            Console.CursorLeft -= c_progress_width + 2;

            DrawProgressBar( c_progress_width, complete );

            return this;
        }

        private void DrawProgressBar( int width, float complete )
        {
            // complete is a fraction of 1: width 10 and 0.35 give variance 3 (truncated) and
            // invariance 7, drawing [###       ]. A value above 1 makes invariance negative, and
            // PadLeft then throws ArgumentOutOfRangeException.
            var variance = (int)( width * complete );
            var invariance = width - variance;

            Console.Write( string.Format( "{0}{1}{2}{3}",
                c_progress_open,
                string.Empty.PadLeft( variance, c_progress_indicator ),
                string.Empty.PadLeft( invariance, c_progress_invercator ),
                c_progress_close ) );
        }

        /// <summary>
        /// Writes raw padding at the cursor without applying the indent.
        /// </summary>
        public CommandConsole Pad( int width = 3, char pad = ' ' )
        {
            Console.Write( string.Empty.PadLeft( width, pad ) );

            return this;
        }

        /// <summary>
        /// It is public, so a caller can place the current indent before text written with the
        /// non-indenting Write overloads.
        /// </summary>
        public void Indenture()
        {
            Console.Write( string.Empty.PadRight( c_indent ) );
        }

        /// <summary>
        /// Each depth is pushed so Outdent removes exactly the last amount added: Indent(3) then
        /// Indent(2) gives 5 spaces, and one Outdent returns to 3.
        /// </summary>
        public CommandConsole Indent( int depth = 3 )
        {
            c_indent += depth;

            c_indent_stack.Push( depth );
            
            return this;
        }

        public CommandConsole Outdent()
        {
            // An Outdent without a matching Indent pops an empty stack and throws
            // InvalidOperationException.
            c_indent -= c_indent_stack.Pop();

            return this;
        }

        /// <summary>
        /// Replaces the grid with one sized from the window as it is now, and returns the grid
        /// rather than the console, so a chain continues on the grid.
        /// </summary>
        public CommandGrid SetGrid()
        {
            return ( c_grid = new CommandGrid( Console.WindowWidth, Console.BufferWidth ) );
        }

        public CommandConsole WriteGridRow( params object[] values )
        {
            // The row text is written through WriteLine, so it gets the current indent.
            if( c_grid != null ) WriteLine( c_grid.Row( values ) );

            return this;
        }
        
        public string ReadLine( string label )
        {
            // The prompt goes through Write and is not indented; the result is whatever
            // Console.ReadLine returns, including null once input has ended.
            Write( label + " " );

            return Console.ReadLine();
        }

        public T ReadLine<T>( string label )
        {
            return CommandArguments.ConvertValue<T>( ReadLine( label ) );
        }

        public string ReadPassword( string label )
        {
            Write( label + " " );

            string input = string.Empty;

            while( true )
            {
                // Passing true keeps the key from echoing, so only the asterisks written below
                // appear.
                ConsoleKeyInfo k = Console.ReadKey( true );

                if( k.Key == ConsoleKey.Enter ) break;

                // Escape abandons entry and returns null without writing a newline, which lets a
                // caller tell a cancel from an empty password.
                if( k.Key == ConsoleKey.Escape ) return null;

                if( k.Key == ConsoleKey.Backspace )
                {
                    // Backspace drops the last buffered character when there is one and is never
                    // appended itself; asterisks already on screen are left as they are.
                    if( input.Length > 0 ) input = input.Substring( 0, input.Length - 1 ); continue;
                }

                input += k.KeyChar;

                Write( "*" );
            }

            // Reached only through Enter; ends the masked line before returning the typed text,
            // which may be empty.
            WriteLine();

            return input;
        }

        #region Internal Data

        private Stack<ConsoleStyle> c_style_stack;

        /// <summary>
        /// Position in the spinner cycle, kept between 0 and 3 by Spin.
        /// </summary>
        private int c_spin_state;

        /// <summary>
        /// Running total of the depths in c_indent_stack; Indenture prints this many spaces.
        /// </summary>
        private int c_indent;

        private Stack<int> c_indent_stack;

        private CommandGrid c_grid;

        /// <summary>
        /// The progress fields stay at zero and the null character until SetProgressBar stores
        /// them.
        /// </summary>
        private int c_progress_width;

        private char c_progress_indicator;

        private char c_progress_invercator;

        private char c_progress_open;

        private char c_progress_close;

        #endregion
    }

    #endregion
}

namespace Evrania.Common
{ 
    ///////////////////////
    // STRING EXTENSIONS //
    ///////////////////////
    //REGION: String Extensions.
    #region String Extensions

    public static class StringExtensions
    {
        /// <summary>
        /// Returns true as soon as any value occurs in line; an empty sequence gives false, and a
        /// null values argument throws before any search.
        /// </summary>
        public static bool Contains( this string line, IEnumerable<string> values )
        {
            if( values == null ) throw new ArgumentNullException( "values" );

            foreach( var value in values )
            {
                if( line.Contains( value ) ) return true;
            }

            return false;
        }

        public static string After( this string line, string start )
        {
            if( string.IsNullOrEmpty( line ) ) throw new ArgumentNullException( "line" );

            if( string.IsNullOrEmpty( start ) ) throw new ArgumentNullException( "start" );

            // Uses the first occurrence: "a=b=c".After("=") gives "b=c"; with no occurrence the
            // result is null, not an empty string.
            var spos = line.IndexOf( start );

            if( spos == -1 ) return null;

            return ( line.Substring( spos + start.Length ) );
        }

        public static string Before( this string line, string end )
        {
            if( string.IsNullOrEmpty( line ) ) throw new ArgumentNullException( "line" );

            if( string.IsNullOrEmpty( end ) ) throw new ArgumentNullException( "end" );

            // Uses the last occurrence: "a.b.c".Before(".") gives "a.b".
            var epos = line.LastIndexOf( end );

            if( epos == -1 ) return null;

            return ( line.Substring( 0, epos ) );
        }

        public static string BetweenFurthest( this string line, string start, string end )
        {
            if( string.IsNullOrEmpty( line ) ) throw new ArgumentNullException( "line" );

            if( string.IsNullOrEmpty( start ) ) throw new ArgumentNullException( "start" );

            if( string.IsNullOrEmpty( end ) ) throw new ArgumentNullException( "end" );

            // Takes the first start and the last end, so "[a][b]" with [ and ] gives "a][b".
            var spos = line.IndexOf( start );
            
            if( spos == -1 ) return null;

            var epos = line.LastIndexOf( end );

            if( epos == -1 ) return null;
            // An end that lies before or inside the start marker gives null: in "x]y[" start is at
            // 3 and end at 1.
            if( epos < spos + start.Length ) return null;

            return ( line.Substring( spos + start.Length, epos - ( spos + start.Length ) ) );
        }

        public static string BetweenNearest( this string line, string start, string end )
        {
            if( string.IsNullOrEmpty( line ) ) throw new ArgumentNullException( "line" );

            if( string.IsNullOrEmpty( start ) ) throw new ArgumentNullException( "start" );

            if( string.IsNullOrEmpty( end ) ) throw new ArgumentNullException( "end" );

            var spos = line.IndexOf( start );

            if( spos == -1 ) return null;

            // The end search begins just past the start marker, so "[a][b]" with [ and ] gives
            // "a".
            var epos = line.IndexOf( end, spos + start.Length );

            if( epos == -1 ) return null;
            if( epos < spos + start.Length ) return null;

            return ( line.Substring( spos + start.Length, epos - ( spos + start.Length ) ) );
        }

        /// <summary>
        /// Because this is an iterator, the argument checks run only when enumeration begins, not
        /// when BetweenEach is called.
        /// </summary>
        public static IEnumerable<string> BetweenEach( this string line, string start, string end )
        {
            if( string.IsNullOrEmpty( line ) ) throw new ArgumentNullException( "line" );

            if( string.IsNullOrEmpty( start ) ) throw new ArgumentNullException( "start" );

            if( string.IsNullOrEmpty( end ) ) throw new ArgumentNullException( "end" );
            
            int spos = -1;

            while( true )
            {
                // Each search starts one past the previous start, not past its end, so nested
                // markers overlap: "[[x]]" yields "[x" and then "x", while "[a][b]" yields "a" and
                // "b".
                spos = line.IndexOf( start, spos + 1 );
            
                if( spos == -1 ) break;

                int epos = line.IndexOf( end, spos + start.Length );

                // Enumeration stops at the first start with no end after it, even if later starts
                // exist.
                if( epos == -1 || epos < spos + start.Length ) break;

                yield return ( line.Substring( spos + start.Length, epos - ( spos + start.Length ) ) );
            }

            yield break;
        }

        public static string EllipsisTrim( this string value, int width )
        {
            // Longer text keeps width - 3 characters plus "...", giving exactly width characters:
            // "abcdefgh" at 5 becomes "ab...". With width below 3 and longer text, Substring gets
            // a negative length and throws.
            return (
                ( value.Length > width ) ?
				
                    string.Format( "{0}...", value.Substring( 0, width - 3 ) ) :
                    value );
        }
    }

    #endregion
    //ENDREGION

    ///////////////////
    // XML EXTENSION //
    ///////////////////
    //REGION: XML Extension.
    #region XML Extension

    static class XmlExtensions
    {
        //Attributes

        public static string AttributeValueOrFallback( this XElement element, string name, string fallback = null )
        {
            // A missing attribute gives fallback, which is null unless supplied; an attribute that
            // exists but is empty returns the empty string, not fallback.
            var attribute = element.Attribute( name );

            return ( attribute == null ) ? fallback : attribute.Value;
        }
    }

    #endregion
    //ENDREGION
}
