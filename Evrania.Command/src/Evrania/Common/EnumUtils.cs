/*
 * Converts command-line text to enum values and tests whether text names an enum member. Each
 * exists in a generic form and in a form that takes the enum Type at run time. Every method
 * compares the trimmed, lower-cased input with the lower-cased name of each value from
 * Enum.GetValues. Matching therefore ignores case and surrounding spaces, but it accepts only
 * member names and never numeric text. The parse methods fall back to a value the caller supplies
 * on blank or unknown input, while the tests throw on blank input.
 */
using System;
using System.Linq;

namespace Evrania.Common
{
    /// <summary>
    // Static class to assist with conversions of 'enum' to and from string.
    /// </summary>
    static class EnumUtils
    {
        /// <summary>
        /// Primary conversion function to parse the string into an 'enum' instance. This method
        /// will also take a 'fallback' value. If the conversion fails, the 'fallback' value will 
        /// be returned. This method is most useful when parsing off the command-line.
        /// 
        /// Parsing is CASE-INSENSITIVE.
        /// 
        /// </summary>
        /// <typeparam name="T">The enum type; it must be an enum.</typeparam>
        /// <param name="value">The value to convert</param>
        /// <param name="fallback">The enum value to use during failure.</param>
        /// <returns>The converted enum value on success, fallback on failure.</returns>
        public static T ParseEnum<T>(string value, T fallback) where T : struct, IConvertible
        {
            // The struct and IConvertible constraints still admit non-enum types such as int, so
            // the enum check has to happen at run time.
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enum");

            // Null, empty and whitespace-only input all return the fallback without any scan.
            if (string.IsNullOrWhiteSpace(value))
                return fallback;

            foreach (T ty in System.Enum.GetValues(typeof(T)))
            {
                // Example: " Cloud " and "CLOUD" both match a member named Cloud.
                if (string.Compare(ty.ToString().ToLower(), value.Trim().ToLower()) == 0)
                    return ty;
            }

            // An unknown name also returns the fallback, so the result alone cannot show whether
            // the input matched. IsEnumValue answers that question.
            return fallback;
        }

        /// <summary>
        /// Primary conversion function to parse the string into an 'enum' instance. This method
        /// will also take a 'fallback' value. If the conversion fails, the 'fallback' value will 
        /// be returned. This method is most useful when parsing off the command-line. 
        /// 
        /// Parsing is CASE-INSENSITIVE.
        /// </summary>
        /// <typeparam name="T">The enum type; it must be an enum.</typeparam>
        /// <param name="value">The value to convert</param>
        /// <param name="fallback">The enum value to use during failure.</param>
        /// <returns>The converted enum value on success, fallback on failure.</returns>
        public static object ParseEnum(string value, Type etype, string fallback)
        {
            // Same matching as the generic form, for callers that hold only the enum Type. A match
            // is returned as a boxed value of etype.
            if (!etype.IsEnum)
                throw new ArgumentException("T must be an enum");

            if (string.IsNullOrWhiteSpace(value))
                return Enum.Parse(etype, fallback);

            foreach (object ty in System.Enum.GetValues(etype))
            {
                if (string.Compare(ty.ToString().ToLower(), value.Trim().ToLower()) == 0)
                    return ty;
            }

            return Enum.Parse(etype, fallback);
        }

        /// <summary>
        /// Primative test to determin whether the enum value is legal (a valid enum
        /// string). This is not case-sensistive, so it will be useful for command-line
        /// driven applications.
        /// </summary>
        /// <typeparam name="T">The enum type; it must be an enum.</typeparam>
        /// <param name="value">The value to convert</param>
        /// <returns>The converted enum value on success</returns>
        public static bool IsEnumValue<T>(string value) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enum");
        
            // Unlike ParseEnum, blank input is an error here and not a false result, so callers
            // must check for a missing value first.
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentNullException("value");

            foreach (T ty in System.Enum.GetValues(typeof(T)))
            {
                if (string.Compare(ty.ToString().ToLower(), value.Trim().ToLower()) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Primative test to determin whether the enum value is legal (a valid enum
        /// string). This is not case-sensistive, so it will be useful for command-line
        /// driven applications.
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The converted enum value on success</returns>
        public static bool IsEnumValue(string value, Type etype)
        {
            if (!etype.IsEnum)
                throw new ArgumentException("T must be an enum");

            // Blank input throws here as well, matching the generic test.
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentNullException("value");

            foreach (object ty in System.Enum.GetValues(etype))
            {
                if (string.Compare(ty.ToString().ToLower(), value.Trim().ToLower()) == 0)
                    return true;
            }

            return false;
        }
    }
}
