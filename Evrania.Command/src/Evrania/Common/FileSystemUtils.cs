/*
 * Escapes and restores characters that cannot appear in file names, using a percent sign followed
 * by the character code in hexadecimal. FileNameEncode rewrites '%' and each character listed by
 * Path.GetInvalidFileNameChars, and FileNameDecode turns each percent escape back into its
 * character.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Evrania.Common
{
    /// <summary>
    /// Class of utility functions for Filesystem...
    /// </summary>
    static class FileSystemUtils
    {
        /// <summary>
        /// Encodes a folder or file name
        /// </summary>
        /// <param name="value">The value to be encoded</param>
        /// <returns>Encoded folder or file name</returns>
        public static string FileNameEncode(this string value)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            StringBuilder builder = new StringBuilder();
            foreach (char ch in value)
            {
                if (invalidChars.Contains(ch) || ch == '%')
                {
                    // Example: ':' (code 3A) becomes "%3A", and '%' itself "%25". The hex digits
                    // are uppercase, two of them, as FileNameDecode reads.
                    builder.Append(string.Format("%{0}", ((int)ch).ToString("X2")));
                }
                else
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Decodes a folder or file name
        /// </summary>
        /// <param name="value">A file or folder name</param>
        /// <returns>The decoded value</returns>
        public static string FileNameDecode(string value)
        {
            StringBuilder builder = new StringBuilder();
            int index;
            // The loop stops two characters before the end, because an escape needs two hex digits
            // after the '%'. The tail is then appended unchanged. Example: "a%3Ab" yields 'a',
            // then ':', then the tail "b", giving "a:b".
            for (index = 0; index < (value.Length - 2); index++)
            {
                if (value[index] == '%')
                {
                    // Anything other than hex digits after a '%' makes int.Parse throw
                    // FormatException.
                    builder.Append((char)int.Parse(value.Substring(index + 1, 2), System.Globalization.NumberStyles.HexNumber));
                    index += 2;
                }
                else
                {
                    builder.Append(value[index]);
                }
            }
            builder.Append(value.Substring(index));
            return builder.ToString();
        }

    }
}
