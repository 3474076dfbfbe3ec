/*
 * Converts text to and from Base64 using UTF-16 little-endian bytes (Encoding.Unicode), so every
 * character becomes two bytes before encoding. The two methods round-trip only with each other,
 * not with Base64 made from UTF-8 text.
 */
using System;
using System.Text;

namespace Evrania.Common
{
    /// <summary>
    /// Class of utility methods to help with BASE64 encoding / decoding
    /// </summary>
    class Base64Utils
    {
        /// <summary>
        /// Encoding method for text
        /// </summary>
        /// <param name="toEncode">Text to encode</param>
        /// <returns>BASE64 version of text</returns>
        public static string EncodeTo64(string toEncode)
        {
            // Example: "A" becomes the bytes 41 00 and encodes as "QQA=".
            byte[] toEncodeAsBytes
                  = System.Text.Encoding.Unicode.GetBytes(toEncode);
            string returnValue
                  = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        /// <summary>
        /// Decoding method for text
        /// </summary>
        /// <param name="encodedData">Text to decode</param>
        /// <returns>Decoded text</returns>
        public static string DecodeFrom64(string encodedData)
        {
            // Input that is not valid Base64 makes Convert.FromBase64String throw FormatException.
            byte[] encodedDataAsBytes
                = System.Convert.FromBase64String(encodedData);
            string returnValue =
               System.Text.Encoding.Unicode.GetString(encodedDataAsBytes);
            return returnValue;
        }
    }
}
