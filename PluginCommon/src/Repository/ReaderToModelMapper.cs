using System;
using System.Data.SqlClient;
using System.Reflection;

namespace PluginCommon.Repository.Helpers
{
    /// <summary>
    /// Builds a T from the current row of a reader. A simple T (number, string, date, enum) is the
    /// value of column 0; any other T gets each column whose name matches one of its public
    /// writable properties (case-insensitive). NULL columns and columns without a property are left out.
    /// </summary>
    public static class ReaderToModelMapper
    {
        public static T Map<T>(SqlDataReader reader) where T : new()
        {
            Type type = typeof(T);
            if (IsSimple(type))
            {
                return reader.IsDBNull(0) ? default(T) : (T)ConvertTo(reader.GetValue(0), type);
            }

            var model = new T();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                PropertyInfo property = type.GetProperty(reader.GetName(i),
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite || reader.IsDBNull(i))
                {
                    continue;
                }
                property.SetValue(model, ConvertTo(reader.GetValue(i), property.PropertyType), null);
            }
            return model;
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid);
        }

        private static object ConvertTo(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            return Convert.ChangeType(value, type);
        }
    }
}
