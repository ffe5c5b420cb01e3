/*
 * Gives an enum value's display text: the text of its Description attribute, or the value's own
 * name when the member has none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Melretro.CoreServices.Common.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's [Description] text, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            try
            {
                // A combined or undefined value, such as 5 or "A, B", names no field, so GetField
                // returns null; the attribute lookup then throws and the catch returns the
                // ToString text.
                FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
                var result = Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute)) as DescriptionAttribute;
                return result == null ? value.ToString() : result.Description;
            }
            catch
            {
                return value.ToString();
            }
        }
    }
}
