using System;

namespace PluginCommon.Attributes
{
    /// <summary>
    /// Marks a service operation that users without write roles may call even when it is not a
    /// GET.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AllowReadOnlyUsersAttribute : Attribute
    {
    }
}
