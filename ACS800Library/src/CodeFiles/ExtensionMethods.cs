/*
 * Reads the Description attribute text of an enum value, falling back to the value's name, and
 * shortens strings to a maximum length.
 */
using System.Reflection;
using System.ComponentModel;

namespace ACS800Library.CodeFiles
{
    public static class ExtensionMethods
    {
        public static string DescriptionAttr<T>(this T source)
        {
            // Needs ToString to name a field of the type, as a defined enum member does; otherwise
            // GetField returns null and the next line throws.
            FieldInfo fi = source.GetType().GetField(source.ToString());

            DescriptionAttribute[] attributes =
                     (DescriptionAttribute[])fi.GetCustomAttributes(
                     typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return source.ToString();
        }

        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Example: "abcdef".Truncate(3) gives "abc"; null and empty strings come back
            // unchanged.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
