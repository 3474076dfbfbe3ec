/*
 * Lays out one console line as a row of columns. Fixed-width cells pad or cut their value,
 * variable-width cells take the value as it is, and constant cells repeat the same text on every
 * row. Columns are added in order through chained calls, which clamp each width against the buffer
 * width given at construction. Row then walks the columns left to right and uses its values only
 * for the non-constant cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evrania.Command
{
    public class CommandGrid
    {
        public enum TextAlign
        {
            Left,
            Center,
            Right,
            Padding
        }

        /// <summary>
        /// A Wide of 0 marks a variable-width column. Text is set only for constant columns.
        /// </summary>
        private struct Column
        {
            public int Wide;
            public TextAlign Align;
            public string Text;
        }

        int c_console_width;                // total width of console
        int c_buffer_width;                 // max length of text you can write
        List<Column> c_columns;

        // constructor
        internal CommandGrid(int cwidth, int bwidth)
        {
            this.c_console_width = cwidth;
            this.c_buffer_width = bwidth;
            this.c_columns = new List<Column>();
        }

        // add a column of non-specific width
        public CommandGrid AddVariableWidthColumn()
        {
            this.c_columns.Add(new Column() { Wide = 0, Align = TextAlign.Left, Text = null });
            return this;
        }

        // add fixed width column
        public CommandGrid AddFixedWidthColumn(int wide, TextAlign align = TextAlign.Left)
        {
            // Oversized widths are clamped, not rejected. A width over the buffer becomes buffer
            // minus 1, and any part past the remaining space is then cut away. Example: with a
            // buffer of 80, 70 already used and wide 20, the column gets 10.
            if (wide < 0) throw new ArgumentOutOfRangeException("wide");
            if (wide > this.c_buffer_width) wide = c_buffer_width - 1;
            if (this.CurrentLength() + wide > this.c_buffer_width) wide = c_buffer_width - this.CurrentLength();
            this.c_columns.Add(new Column() { Wide = wide, Align = align, Text = null });
            return this;
        }

        // add padding or stylized column
        public CommandGrid AddConstantColumn(int wide, char padChar = ' ')
        {
            return this.AddConstantColumn(string.Empty.PadLeft(wide, padChar));
        }

        // add constant column
        public CommandGrid AddConstantColumn(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            // Text that would overflow is cut to leave one column spare. Example: with a buffer of
            // 80 and 75 used, a 10-character text keeps its first 4 characters; with no room left
            // it keeps none.
            if (this.CurrentLength() + text.Length > c_buffer_width) text = text.Substring(0, Math.Max(0, c_buffer_width - this.CurrentLength() - 1));
            this.c_columns.Add(new Column() { Wide = text.Length, Align = TextAlign.Padding, Text = text });
            return this;
        }

        // current length
        private int CurrentLength()
        {
            Int32 sum = 0; foreach (Column c in this.c_columns) sum += c.Wide;
            return sum;
        }

        // write a row with values...
        internal string Row(params object[] values)
        {
            // Values are matched to the data columns in order. Extra values are ignored, and a
            // missing value leaves a blank cell of the column's width.
            StringBuilder builder = new StringBuilder();
            Int32 item = 0;
            foreach (Column col in this.c_columns)
            {
                if (col.Text != null)
                {
                    builder.Append(col.Text);
                }
                else if (col.Align == TextAlign.Padding)
                {
                    builder.Append(string.Empty.PadLeft(col.Wide));
                }
                else
                {
                    string text = string.Empty;
                    if (item < values.Length)
                    {
                        // A null value prints as an empty cell. Other values use ToString with
                        // trailing whitespace trimmed before the width check, so trailing spaces
                        // never force a cut.
                        if (values[item] == null)
                            text = string.Empty;
                        else
                            text = values[item].ToString().TrimEnd();

                        // A long value is cut to Wide-3 characters plus "...". Example: Wide 10
                        // turns "abcdefghijklm" into "abcdefg...". A column narrower than 3 keeps
                        // only its first Wide characters. Variable-width columns are never cut.
                        if (col.Wide > 0 && text.Length > col.Wide)
                            text = col.Wide < 3 ? text.Substring(0, col.Wide) : text.Substring(0, col.Wide - 3) + "...";
                        item += 1;
                    }

                    switch (col.Align)
                    {
                        case TextAlign.Left:
                            {
                                // For a variable-width column Wide is 0, so the value is written
                                // at its own length.
                                builder.Append(text.PadRight(col.Wide));
                            }
                            break;
                        case TextAlign.Right:
                            {
                                builder.Append(text.PadLeft(col.Wide));
                            }
                            break;
                        case TextAlign.Center:
                            {
                                // When the spare space is odd, the extra space goes to the right.
                                // Example: Wide 10 with "abc" gives 3 spaces, the text, then 4
                                // spaces.
                                Int32 pad = (col.Wide - text.Length) / 2;
                                builder.Append((string.Empty.PadLeft(pad) + text).PadRight(col.Wide));
                            }
                            break;
                    }
                }
            }
            return builder.ToString();
        }
    }
}
