using System;
using System.Collections.Generic;

namespace VelteVio.Extensions
{
    public static class DictionaryReadExtension
    {
        /// <summary>
        /// Sets field only when key is present, converting the stored value to the field's type. A
        /// stored null is taken only when acceptNull is true.
        /// </summary>
        public static IDictionary<string, object> Read<T>(this IDictionary<string, object> properties, string key, ref T field, bool acceptNull = false)
        {
            object value;
            if (properties.TryGetValue(key, out value) && (value != null || acceptNull))
                field = Convert<T>(value);
            return properties;
        }

        /// <summary>
        /// Sets field to the converted value under key, or to its default when the key is absent.
        /// </summary>
        public static IDictionary<string, object> Read<T>(this IDictionary<string, object> properties, string key, out T field)
        {
            object value;
            field = properties.TryGetValue(key, out value) ? Convert<T>(value) : default(T);
            return properties;
        }

        static T Convert<T>(object value)
        {
            if (value == null || value is T)
                return (T)value;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type));
        }
    }

    public static class RandomExtension
    {
        /// <summary>
        /// One element of list, picked by rng; throws on an empty list.
        /// </summary>
        public static T Random<T>(this IList<T> list, System.Random rng)
        {
            return list[rng.Next(list.Count)];
        }
    }
}
