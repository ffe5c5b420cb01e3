using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Melretro.SQLsafe.Common.Helpers;
using TracerX;

namespace Melretro.SQLsafe.Common
{
    /// <summary>
    /// Dumps an object's public fields and properties and their values to a logger, walking
    /// nested objects and collections up to a maximum depth and reporting objects already seen
    /// (by hash code) as back references instead of walking them again. Same walk as the core
    /// services' ObjectLogger, without its member filters.
    /// </summary>
    internal class ObjectLogger
    {
        private readonly Logger _logX;
        private readonly int _maxDepth;
        private readonly List<int> _hashListOfFoundElements = new List<int>();
        private int _depth;

        private ObjectLogger(Logger l, int maxDepth)
        {
            _logX = l;
            _maxDepth = maxDepth;
        }

        /// <summary>
        /// Dumps the specified element to a logger, recursing up to <paramref name="maxDepth"/> levels.
        /// </summary>
        public static void Dump(Logger l, object element, int maxDepth)
        {
            ArgumentHelper.AssertNotNull(l, "logger");
            new ObjectLogger(l, maxDepth).DumpElement(element);
        }

        private void DumpElement(object element)
        {
            try
            {
                if (++_depth > _maxDepth)
                    return;
                if (element == null)
                {
                    _logX.Info("DumpElement(null)");
                    return;
                }
                if (element is Type)
                {
                    _logX.InfoFormat("DumpElement({0})", element);
                    return;
                }

                Type t = element.GetType();
                using (_logX.InfoCall(string.Format("DumpElement({0})", t.FullName)))
                {
                    if (element is ValueType || element is string)
                    {
                        _logX.Info(FormatValue(element));
                        return;
                    }

                    IEnumerable enumerable = element as IEnumerable;
                    if (enumerable != null)
                    {
                        // Collections list only their items; nested collections are not checked against the seen list.
                        foreach (object el in enumerable)
                        {
                            if (el is IEnumerable && !(el is string) || !AlreadyTouched(el))
                                DumpElement(el);
                            else
                                _logX.Info(string.Format("{{{0}}} <-- bidirectional reference found", el.GetType().FullName));
                        }
                        return;
                    }

                    _hashListOfFoundElements.Add(element.GetHashCode());
                    foreach (MemberInfo mi in t.FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance, null, null))
                        WriteValue(element, mi);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.Log(_logX, string.Format("DumpElement({0}) Exception", element.GetType()), e);
            }
            finally
            {
                _depth--;
            }
        }

        private void WriteValue(object element, MemberInfo memberInfo)
        {
            try
            {
                FieldInfo fi = memberInfo as FieldInfo;
                PropertyInfo pi = memberInfo as PropertyInfo;
                Type type = fi != null ? fi.FieldType : pi.PropertyType;
                object value = fi != null ? fi.GetValue(element) : pi.GetValue(element, null);

                // Nulls, value types and strings take one line; anything else gets a header line
                // ("..." for collections, "{ }" otherwise) and is dumped one level deeper.
                if (value == null || type.IsValueType || type == typeof(string))
                {
                    _logX.Info(string.Format("{0}: {1}", memberInfo.Name, FormatValue(value)));
                    return;
                }
                bool isEnumerable = typeof(IEnumerable).IsAssignableFrom(type);
                _logX.Info(string.Format("{0}: {1}", memberInfo.Name, isEnumerable ? "..." : "{ }"));
                if (isEnumerable || !AlreadyTouched(value))
                    DumpElement(value);
                else
                    _logX.Info(string.Format("{{{0}}} <-- bidirectional reference found", value.GetType().FullName));
            }
            catch (Exception e)
            {
                ExceptionLogger.Log(_logX, string.Format("WriteValue({0}, {1}) Exception", element.GetType().FullName, memberInfo.Name), e);
            }
        }

        private bool AlreadyTouched(object value)
        {
            return value != null && _hashListOfFoundElements.Contains(value.GetHashCode());
        }

        private static string FormatValue(object o)
        {
            if (o == null)
                return "null";
            if (o is DateTime)
                return ((DateTime)o).ToShortDateString();
            if (o is string)
                return string.Format("\"{0}\"", o);
            if (o is ValueType)
                return o.ToString();
            return o is IEnumerable ? "..." : "{ }";
        }
    }
}
