using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Melretro.SQLsafe.Common.Extensions
{
    internal static class EnumExtensions
    {
        /// <summary>
        /// Get enum description
        /// </summary>
        /// <param name="value">the enum value</param>
        /// <returns>return the description of the enum</returns>
        public static string GetDescription(this Enum value)
        {
            try
            {
                // A combined flag value's ToString is "A, B", which names no field. GetField then
                // returns null, the attribute lookup throws, and the catch returns that text.
                FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
                var result = Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute)) as DescriptionAttribute;
                return result == null ? value.ToString() : result.Description;
            }
            catch
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Set/unset Flug value in an enum. Before adding your custom method to Enum.
        /// visit http://stackoverflow.com/questions/4118191/how-do-i-write-an-extension-method-that-targets-all-enums
        /// All the effort was made to maintain enum type
        /// </summary>
        /// <typeparam name="TEnum">class extending Enum</typeparam>
        /// <param name="enumObj">the flugged int value</param>
        /// <param name="flug">flug being adjusted</param>
        /// <param name="isChecked">set or unset flug</param>
        /// <returns>if ok, return the value, else throw argument exception</returns>
        public static TEnum SetFlugAs<TEnum>(this TEnum enumObj, TEnum flug, bool isChecked) where TEnum : struct, IConvertible, IComparable, IFormattable
        {
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("TEnum must be an enum.");
            }

            // Casting through object to int only works when the underlying type is int; other
            // underlying types throw InvalidCastException.
            int base_value = (int) (object) enumObj;
            var flug_value = (int) (object) flug;

            // Example: 0101 set 0010 gives 0111; 0101 unset 0100 gives 0001.
            if (isChecked)
                base_value |= flug_value;
            if (!isChecked)
                base_value &= ~flug_value;

            return (TEnum)(object)base_value;
        }
        
        /// <summary>
        /// Get all flugs used to compose a flug value
        /// </summary>
        /// <typeparam name="TEnum">class extending Enum</typeparam>
        /// <param name="objEnum">the source flug value</param>
        /// <returns>array of flugs</returns>
        public static TEnum[] GetSeparatedSelectedValues<TEnum>(this TEnum objEnum) where TEnum : struct, IConvertible, IComparable, IFormattable
        {
            Type enumType = objEnum.GetType();
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("TEnum must be an enum.");
            }
            
            var value = (int)(object)objEnum;
            // Zero returns a one-element array holding the zero member, not an empty array.
            if (value == 0)
            {
                return new TEnum[] { default(TEnum) };
            }

            // Keeps every nonzero member whose bits are all set in value, including composite
            // members. With A=1, B=2, AB=3 and value 3 the result is A, B, AB.
            return Enum.GetValues(enumType).Cast<int>().Where(e => (e & value) == e && e != 0).Cast<TEnum>().ToArray();
        }

        /// <summary>
        /// convert an array of flugs into a flug value
        /// </summary>
        /// <typeparam name="TEnum">class extending Enum</typeparam>
        /// <param name="values">flug array</param>
        /// <returns>the composed Flug value</returns>
        public static TEnum ToFluggedEnum<TEnum>(this IEnumerable<TEnum> values)  where TEnum : struct, IConvertible, IComparable, IFormattable
        {
            // ORs every flag into zero; an empty sequence gives default(TEnum).
            return values.Aggregate(default(TEnum), (current, value) => current.SetFlugAs(value, true));
        }
    }
}
