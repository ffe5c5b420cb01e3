using System;

namespace Melretro.SQLsafe.Common.SqlServer
{
    /// <summary>
    /// The security model for connecting a SQL server.
    /// </summary>
    [Serializable]
    public enum SqlServerSecurityModel
    {
        /// <summary>Integrated security.</summary>
        Integrated,

        /// <summary>User account.</summary>
        User,

        /// <summary>Windows impersonation. Similar to integrated security, but uses the actual token of a Windows user to perform the impersonation.</summary>
        IntegratedWindowsImpersonation,

        /// <summary>Windows (integrated) security: the same value as <see cref="Integrated"/>.</summary>
        Windows = Integrated
    }
}
