/*
 * Gives enum values a display text: Description looks up the DescriptionAttribute on the enum
 * member's field and falls back to the member name.
 */
using System;
using System.Linq;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    internal static class Extensions
    {
        internal static string Description(this Enum value)
        {
            var attribute = GetValueAttribute<DescriptionAttribute>(value);

            return attribute != null ? attribute.Description : value.ToString();
        }

        private static TAttribute GetValueAttribute<TAttribute>(object value) where TAttribute : Attribute
        {
            var fieldInfos = value.GetType().GetFields();

            foreach (var fieldInfo in fieldInfos.ToList())
            {
                // Enum members are public static fields named as ToString() prints them; a
                // combined flags value such as "A, B" matches none and yields null.
                if (fieldInfo.Name == value.ToString()
                    && fieldInfo.IsPublic
                    && fieldInfo.IsStatic)
                {
                    return fieldInfo.GetCustomAttributes(typeof(TAttribute), false).FirstOrDefault() as TAttribute;
                }
            }

            return default(TAttribute);
        }
    }
}
