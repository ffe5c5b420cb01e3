/*
 * Lists computer names on the network through the Windows NetServerEnum call. GetNetworkComputers
 * passes a ServerType mask, reads the returned native buffer as a packed array of _SERVER_INFO_100
 * records, copies each name into an ArrayList, and releases the buffer with NetApiBufferFree in a
 * finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Security;
using Melretro.SQLsafe.Common.Security;

namespace Melretro.SQLsafe.Common.Win32
{
    /// <summary>
    /// Exposes the NetApi32.dll library
    /// </summary>
    #region NetApi32
    internal sealed class NetApi32
    {
        /// <summary>
        /// Level 100 returns _SERVER_INFO_100 records, and CharSet.Unicode matches their LPWStr
        /// name field.
        /// </summary>
        [DllImport("Netapi32", CharSet = CharSet.Unicode, SetLastError = true), SuppressUnmanagedCodeSecurity]
        public static extern int NetServerEnum(
            string ServerNane, // must be null
            int dwLevel,
            ref IntPtr pBuf,
            int dwPrefMaxLen,
            out int dwEntriesRead,
            out int dwTotalEntries,
            int dwServerType,
            string domain, // null for login domain
            out int dwResumeHandle
            );
        [DllImport("Netapi32", SetLastError = true), SuppressUnmanagedCodeSecurity]
        public static extern int NetApiBufferFree(IntPtr pBuf);
        /// <summary>
        /// A private constructor keeps the class from being created, since all its members are
        /// static.
        /// </summary>
        private NetApi32()
        {
        }
        // Flags used by NetServerEnum.
        [FlagsAttribute]
        public enum ServerType : uint
        {
            Workstation = 0x00000001,
            Server = 0x00000002,
            Sqlserver = 0x00000004,
            Domain_Ctrl = 0x00000008,
            Domain_Bakctrl = 0x00000010,
            Time_Source = 0x00000020,
            SFP = 0x00000040,
            Novell = 0x00000080,
            Domain_Member = 0x00000100,
            Printq_Server = 0x00000200,
            Dialin_Server = 0x00000400,
            Xenix_Server = 0x00000800,
            /// <summary>
            /// Shares bit 0x800 with Xenix_Server, so the two names are one value.
            /// </summary>
            Server_UNIX = 0x00000800,
            NT = 0x00001000,
            WFW = 0x00002000,
            Server_MFPN = 0x00004000,
            Server_NT = 0x00008000,
            Potential_Browser = 0x00010000,
            Backup_Browser = 0x00020000,
            Master_Browser = 0x00040000,
            Domain_Master = 0x00080000,
            Server_OSF = 0x00100000,
            Server_VMW = 0x00200000,
            Windows = 0x00400000,
            DFS = 0x00800000,
            Cluster_NT = 0x01000000,
            Terminalserver = 0x02000000,
            Cluster_VS_NT = 0x04000000,
            DCE = 0x10000000,
            Alternate_Xport = 0x20000000,
            Local_List_Only = 0x40000000,
            Domain_Enum = 0x80000000,
            /// <summary>
            /// Sets every bit of the uint, so it matches any server type.
            /// </summary>
            All = 0xFFFFFFFF
        }
        // used with NetServerEnum
        [StructLayout(LayoutKind.Sequential)]
        public struct _SERVER_INFO_100
        {
            internal int sv100_platform_id;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string sv100_name;
        }

        public static ArrayList GetNetworkComputers(ServerType serverType)
        {
            ArrayList networkComputers = new ArrayList();
            IntPtr pBuf = IntPtr.Zero;
            IntPtr tmpBuf = IntPtr.Zero;
            int entriesRead = 0;
            int totalEntries = 0;
            int resumeHandle = 0;
            // This is the step between records; the size comes from Marshal because padding after
            // the int differs between 32-bit and 64-bit processes.
            int sizeInfo = Marshal.SizeOf(typeof(_SERVER_INFO_100));

            try
            {
                // A preferred maximum length of -1 lets the API allocate as much as it needs, and
                // a null domain means the primary domain.
                int ret = NetServerEnum(null, 100, ref pBuf, -1, out entriesRead, out totalEntries, (int)serverType, null, out resumeHandle);
                if (ret == NativeMethods.ERROR_SUCCESS)
                {
                    for (int i = 0; (i < totalEntries); i++)
                    {
                        // Entry i starts at pBuf plus i times the record size; with a 16-byte
                        // record, entry 2 sits 32 bytes in.
                        tmpBuf = new IntPtr(pBuf.ToInt64() + (i * sizeInfo));
                        _SERVER_INFO_100 svrInfo = (_SERVER_INFO_100)Marshal.PtrToStructure(tmpBuf, typeof(_SERVER_INFO_100));
                        networkComputers.Add(svrInfo.sv100_name);
                    }
                }
            }
            finally
            {
                NetApiBufferFree(pBuf);
            }
            return networkComputers;
        }
    }
    #endregion NetApi32
}
