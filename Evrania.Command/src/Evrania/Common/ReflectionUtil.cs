/*
 * Lists the public properties of an object that carry an attribute of a given type, each paired
 * with that attribute. Option parsing and the help screens read the argument declarations this way.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Evrania.Common
{
    static class ReflectionUtil
    {
        /// <summary>
        /// Each public instance property of the object's type with an attribute of type T (inherited
        /// attributes included), as a pair of the property and its first such attribute.
        /// </summary>
        public static IList<Tuple<PropertyInfo, T>> RetrievePropertyList<T>(object obj) where T : Attribute
        {
            var list = new List<Tuple<PropertyInfo, T>>();
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                T attribute = property.GetCustomAttribute<T>(true);
                if (attribute != null)
                    list.Add(Tuple.Create(property, attribute));
            }
            return list;
        }
    }
}
