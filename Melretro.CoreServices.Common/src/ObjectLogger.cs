using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

using Melretro.CoreServices.Common.Helpers;
using TracerX;

namespace Melretro.CoreServices.Common
{
    /// <summary>
    /// This class illustrates how to traverse an object
    /// dumping all object member fields and properties
    /// and their values. The object graph walk
    /// is protected from infinite loops 
    /// and is depth limited to MAX_DEPTH (50).
    /// </summary>
    /// <remarks>
    /// The filtering mechanism of traversing members are implemented so that
    /// the developer has the choice to use filters or not.<p/>
    /// e.g.<br/>
    /// - no specification of filter:<p/>
    /// this dump all members of the given object<br/>
    /// ObjectLogger.Dump(_logX, settings, MAX_ DEPTH);<p/>
    /// - selecting a filter and passing in the required filter values:<p/>
    /// ObjectLogger.Dump(logX, settings,<br/>
    /// 	10,<br/>
    /// 	ObjectLogger.SelectApplicationAndUserScopedProperties,<br/>
    /// 	userAppSettings);
    /// filterArg is used here to pass the required search values defining/instructing 
    /// which member to dump or not to dump.
    /// </remarks>
    internal class ObjectLogger
    {
        private ObjectLogger()
        {
        }

        private ObjectLogger(Logger l, int maxDepth)
        {
            this._logX = l;
            this._maxDepth = maxDepth;
        }


        /// <summary>
        /// Dumps the specified element to a logger. Recursive up to the default maximum depth.
        /// </summary>
        /// <param name="element">Element to log.</param>
        public static void Dump(object element)
        {
            // Uses the class-wide "ObjectLogger" logger and the default depth of 50.
            ObjectLogger.Dump(LOGX, element, MAX_DEPTH);
        }


        /// <summary>
        /// Dumps the specified element to a logger. May or may not be recursive. Prototype.
        /// </summary>
        /// <param name="l">Logger to use.</param>
        /// <param name="element">Element to log.</param>
        /// <param name="maxDepth">Maximum recusion depth.</param>
        public static void Dump(Logger l, object element, int maxDepth)
        {
            ArgumentHelper.AssertNotNull(l, "logger");

            // Each call builds its own instance, so the depth counter and the list of seen hash
            // codes start empty for every dump.
            ObjectLogger o = new ObjectLogger(l, maxDepth);
            o.DumpElement(element);
        }

        /// <summary>
        /// Dumps the specified element to a logger. May or may not be recursive.
        /// Also safely log details of any enumerable object which has general
        /// support for indexer (c# this[] operator) or IEnumerable.
        /// </summary>
        /// <param name="l">Logger to use.</param>
        /// <param name="element">Element to log.</param>
        /// <param name="maxDepth">Maximum recusion depth.</param>
        /// <param name="filter">Filter selecting the members to dump.</param>
        /// <param name="filterArgs">Search values passed to the filter.</param>
        public static void Dump(Logger l, object element, int maxDepth, MemberFilter filter, object filterArgs)
        {
            ArgumentHelper.AssertNotNull(l, "logger");

            ObjectLogger o = new ObjectLogger(l, maxDepth);
            // A null filter here replaces the SelectAll default that the field initializer sets.
            o._filter = filter;
            o._filterArgs = filterArgs;
            o.DumpElement(element);
        }

        /// <summary>
        /// This filter implementation always returns true
        ///  so that ALL class properties are to be searched.
        ///  This is the default filetr in the class
        /// </summary>
        /// <param name="objMemberInfo">Current Field/Property in the class member collection to check for a match. </param>
        /// <param name="objSearch">Not used in here just a dummy param</param>
        /// <returns>always "true"</returns>
        public static bool SelectAll(MemberInfo objMemberInfo, Object objSearch)
        {
            return true;
        }

        /// <summary>
        /// This filter implementation selects only:
        /// [ApplicaitonScopeSetting("property name")]/[UserScopedSetting("property name")]
        /// The filterArgs is used to filter any "unwanted" app settings
        ///  which are to be excluded from the data dump.(e.g. CM_Instances)
        /// </summary>
        /// <param name="objMemberInfo">Current Field/Property in the class member collection to check for a match. </param>
        /// <param name="objSearch">Filter to check agains the match </param>
        /// <returns>true" if the search values match,"false" otherwise</returns>
        public static bool SelectApplicationAndUserScopedProperties(MemberInfo objMemberInfo, Object objSearch)
        {
            // Only properties can pass this filter, so public fields are always left out when it
            // is used.
            PropertyInfo propertyInfo = objMemberInfo as PropertyInfo;
            if (null == propertyInfo)
                return false;

            // Passing true also picks up setting attributes declared on inherited properties.
            Object[] attributes = propertyInfo.GetCustomAttributes(true);
            Object attr = (from a in attributes
                           where
                                a is ApplicationScopedSettingAttribute ||
                                a is UserScopedSettingAttribute
                           select a).FirstOrDefault();
            if (null == attr)
                return false;

            // objSearch is read as a list of property names to leave out; null or a non-enumerable
            // value excludes nothing. Names are compared through ToString, case-sensitively. For
            // example, {"CM_Instances"} drops the CM_Instances property.
            IEnumerable excludedNames = objSearch as IEnumerable;
            if (null != excludedNames)
            {
                foreach (Object excludedName in excludedNames)
                {
                    if (propertyInfo.Name == excludedName.ToString())
                        return false;
                }
            }

            return true;
        }

        #region Private methods

        private void DumpElement(object element)
        {
            try
            {
                // The depth is raised before any early return, and the finally block lowers it, so
                // every exit path stays balanced. Anything deeper than _maxDepth is skipped
                // without a log line.
                if (++this._depth > this._maxDepth)
                    return;

                if (element == null)
                {
                    _logX.Info("DumpElement(null)");
                    return;
                }

                // A Type is logged by name only and its members are not walked.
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
                        Write(FormatValue(element));
                        return;
                    }

                    // Only non-enumerable objects are recorded, and only by hash code. Two
                    // different objects with equal hash codes count as the same object. The list
                    // is never cleared during one dump, so an object already dumped in another
                    // branch is also reported as a back reference.
                    if (!typeof(IEnumerable).IsAssignableFrom(t))
                        this._hashListOfFoundElements.Add(element.GetHashCode());

                    IEnumerable enumerable = element as IEnumerable;
                    if (enumerable != null)
                    {
                        foreach (object el in enumerable)
                        {
                            // check to see if IEnumerable, if so, recurse.
                            if (el is IEnumerable && !(el is string))
                            {
                                // Nested collections skip the seen-object check, so only the depth
                                // limit stops them from repeating.
                                DumpElement(el);
                            }
                            else
                            {
                                bool alreadyTouched = AlreadyTouched(el);
                                if (!alreadyTouched)
                                    DumpElement(el);
                                else
                                    Write("{{{0}}} <-- bidirectional reference found", el.GetType().FullName);
                            }
                        }
                        // Collections list only their items; their own properties are not written.
                        return;
                    }

                    MemberInfo[] members = t.FindMembers(MemberTypes.Field | MemberTypes.Property,
                        BindingFlags.Public | BindingFlags.Instance, this._filter, this._filterArgs);
                    if (members != null)
                    {
                        foreach (MemberInfo mi in members)
                        {
                            if (mi != null)
                                WriteValue(element, mi);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.Log(_logX, String.Format("DumpElement({0}) Exception", element.GetType()), e);
            }
            finally
            {
                this._depth--;
            }
        }

        private void WriteValue(object element, MemberInfo memberInfo)
        {
            FieldInfo fi = memberInfo as FieldInfo;
            PropertyInfo pi = memberInfo as PropertyInfo;
            if (fi == null && pi == null)
                return;

            try
            {
                string memberName = memberInfo.Name;
                if (fi != null)
                    WriteValue(memberName, fi.FieldType, fi.GetValue(element));
                else
                    WriteValue(memberName, pi.PropertyType, pi.GetValue(element, null));
            }
            catch (Exception e)
            {
                ExceptionLogger.Log(_logX,
                                    String.Format("WriteValue({0}, {1}) Exception", element.GetType().FullName, memberInfo.Name),
                                    e);
            }

        }

        private void WriteValue(string name, Type type, object value)
        {
            try
            {
                // Nulls, value types and strings are printed on one line. Any other value gets a
                // header line ("..." for collections, "{ }" otherwise) and is then dumped one
                // level deeper.
                if (value == null || type.IsValueType || type == typeof(string))
                {
                    Write("{0}: {1}", name, FormatValue(value));
                }
                else
                {
                    bool isEnumerable = typeof(IEnumerable).IsAssignableFrom(type);
                    Write("{0}: {1}", name, isEnumerable ? "..." : "{ }");
                    // Collections are never checked against the seen list, matching the rule in
                    // DumpElement.
                    bool alreadyTouched = !isEnumerable && AlreadyTouched(value);
                    if (!alreadyTouched)
                        DumpElement(value);
                    else
                        Write("{{{0}}} <-- bidirectional reference found", value.GetType().FullName);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.Log(_logX,
                                    String.Format("WriteValue({0}, {1}) Exception", type.FullName, name),
                                    e);
            }
        }

        private bool AlreadyTouched(object value)
        {
            if (value == null)
                return false;

            int hash = value.GetHashCode();
            for (int i = 0; i < this._hashListOfFoundElements.Count; i++)
            {
                if (_hashListOfFoundElements[i] == hash)
                    return true;
            }

            return false;
        }

        private void Write(string value, params object[] args)
        {
            // A params call with no arguments still passes an empty array, so the text always goes
            // through string.Format. Literal braces must be doubled: "{{{0}}}" with "A.B" gives
            // "{A.B}".
            if (args != null)
                value = string.Format(value, args);

            _logX.Info(value);
        }

        private string FormatValue(object o)
        {
            if (o == null)
                return ("null");

            // Only the date is shown, in the current culture's short format. The time of day is
            // dropped.
            if (o is DateTime)
                return (((DateTime)o).ToShortDateString());

            // Strings are quoted, so an empty string shows as "" and can be told apart from null.
            if (o is string)
                return string.Format("\"{0}\"", o);

            if (o is ValueType)
                return (o.ToString());

            if (o is IEnumerable)
                return ("...");

            return "{ }";
        }
        #endregion

        #region Members
        // TracerX logging object 
        private static Logger LOGX = Logger.GetLogger("ObjectLogger");

        private static readonly int MAX_DEPTH = 50;
        private readonly List<int> _hashListOfFoundElements = new List<int>();
        private int _maxDepth = ObjectLogger.MAX_DEPTH;
        private Logger _logX;
        private int _depth;
        /// <summary>
        /// The default filter accepts every public instance field and property, and it ignores
        /// _filterArgs.
        /// </summary>
        private MemberFilter _filter = new MemberFilter(ObjectLogger.SelectAll);
        private Object _filterArgs;

        #endregion Members
    }
}
