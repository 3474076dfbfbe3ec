/*
 * Converts strings to and from Base64 text. Each string is handled as UTF-16 little-endian bytes
 * (Encoding.Unicode), so output round-trips through DecodeFrom64 but not through decoders that
 * expect UTF-8.
 */
using System;
using System.Text;

namespace Evrania.Common
{
    class Base64Utils
    {
        public static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.Unicode.GetBytes(toEncode);
            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        public static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            string returnValue = System.Text.Encoding.Unicode.GetString(encodedDataAsBytes);
            return returnValue;
        }
    }
}
