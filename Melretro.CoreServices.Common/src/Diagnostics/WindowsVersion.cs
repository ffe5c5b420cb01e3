/*
 * Works out, once per process, a readable name and edition for the Windows installation. The
 * static constructor acts only on NT-family platforms. There it calls GetVersionEx for the major
 * and minor version, product type and suite mask. For some versions it also calls GetSystemInfo
 * for the processor architecture, GetSystemMetrics for edition flags, and GetProductInfo, whose
 * code GetProductName turns into text. The results are stored in two read-only fields behind Name
 * and Edition, while Version and ServicePack read Environment.OSVersion on every call instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Management;
using System.Diagnostics;
using System.Text;
using System.IO;
using TracerX;

namespace Melretro.CoreServices.Common.Diagnostics
{
   /// <summary>
   /// All members are static. Name and Edition stay empty strings when the platform is not
   /// NT-family, when GetVersionEx fails, or when the version has no branch in the static
   /// constructor.
   /// </summary>
   public static class WindowsVersion
   {
      /*
       * code: http://stackoverflow.com/questions/2819934/detect-windows-7-in-c-sharp-windows-forms
       * extended, see for more details: http://msdn.microsoft.com/en-us/library/windows/desktop/ms724833(v=vs.85).aspx
       */
      #region Win32 API stuff

      // CPU architectures

      private const int PROCESSOR_ARCHITECTURE_INTEL = 0;
      /// <summary>
      /// Values of wProcessorArchitecture as filled by GetSystemInfo. Only IA64 and AMD64 change
      /// the text; any other value leaves the edition without an architecture suffix.
      /// </summary>
      private const int PROCESSOR_ARCHITECTURE_IA64 = 6;
      private const int PROCESSOR_ARCHITECTURE_AMD64 = 9;
      private const int PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

      // SystemMetrics

      private const int SM_DEBUG = 22;
      /// <summary>
      /// Indexes for GetSystemMetrics. Because that import is declared to return bool, any nonzero
      /// metric reads as true, which is all these flag checks need.
      /// </summary>
      private const int SM_TABLETPC = 86;
      private const int SM_MEDIACENTER = 87;
      private const int SM_STARTER = 88;
      private const int SM_SERVERR2 = 89;

      // Product suites

      private const int VER_SUITE_BLADE = 0x00000400;
      /// <summary>
      /// Suite flags, each a single bit of wSuiteMask. Tests use (mask &amp; flag) == flag, so
      /// other bits set alongside a flag do not affect its test.
      /// </summary>
      private const int VER_SUITE_COMPUTE_SERVER = 0x00004000;
      private const int VER_SUITE_DATACENTER = 0x00000080;
      private const int VER_SUITE_ENTERPRISE = 0x00000002;
      private const int VER_SUITE_EMBEDDEDNT = 0x00000040;
      private const int VER_SUITE_PERSONAL = 0x00000200;
      private const int VER_SUITE_STORAGE_SERVER = 0x00002000;

      // Product types

      private const int VER_NT_WORKSTATION = 0x0000001;
      /// <summary>
      /// Values of wProductType. Every switch treats a domain controller exactly like a server, and
      /// a product type outside these three appends nothing in those switches.
      /// </summary>
      private const int VER_NT_DOMAIN_CONTROLLER = 0x0000002;
      private const int VER_NT_SERVER = 0x0000003;

      /*
       * The name of versions indicated through the Windows version number
       */
      public static readonly Version Janus = new Version(5, 0);				// Windows 2000, Days of Undoings
      /// <summary>
      /// Major.minor pairs matching the cases the static constructor handles. They carry no build
      /// number, so System.Version ordering puts them below a full OS version: on 6.1.7601, Version
      /// &gt;= Seven is true while Version == Seven is false.
      /// </summary>
      public static readonly Version Whistler = new Version(5, 1);			// Whistler (XP)
      public static readonly Version Longhorn = new Version(6, 0);			// Longhorn (Vista)
      public static readonly Version Seven = new Version(6, 1);			// Seven

      public static readonly Version Eight = new Version(6, 2);
     
      /// <summary>
      /// Fills the struct in place. Of its contents, only the architecture field in the leading
      /// union is ever read.
      /// </summary>
      [DllImport("kernel32.dll")]
      static extern void GetSystemInfo(out SYSTEM_INFO lpSystemInfo);

      /// <summary>
      /// Reads into the passed struct, so the caller must set dwOSVersionInfoSize beforehand. A
      /// false result leaves Name and Edition empty.
      /// </summary>
      [DllImport("kernel32.dll")]
      static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

      /// <summary>
      /// The native result is an int; declaring bool here makes any nonzero metric true.
      /// </summary>
      [DllImport("user32")]
      static extern bool GetSystemMetrics(int smIndex);

      /// <summary>
      /// Writes the edition code straight into the enum, so a code with no member still arrives and
      /// maps to an empty string in GetProductName. Callers here do not check its bool result.
      /// </summary>
      [DllImport("Kernel32.dll")]
      static extern bool GetProductInfo(
       int osMajorVersion, int osMinorVersion,
       int spMajorVersion, int spMinorVersion,
       out ProductType edition);

      #endregion

      /// <summary>
      /// Mirrors the native OSVERSIONINFOEX field by field. The native side writes by offset, and
      /// Marshal.SizeOf of this layout is the size handed in, so fields must keep their order and
      /// widths.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      private struct OSVERSIONINFOEX
      {
         public int dwOSVersionInfoSize;
         public int dwMajorVersion;
         public int dwMinorVersion;
         public int dwBuildNumber;
         public int dwPlatformId;
         /// <summary>
         /// An inline buffer of 128 characters inside the struct, not a pointer, matching the
         /// native fixed array.
         /// </summary>
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
         public string szCSDVersion;
         public short wServicePackMajor;
         public short wServicePackMinor;
         /// <summary>
         /// Bit set of the VER_SUITE_ flags declared above.
         /// </summary>
         public short wSuiteMask;
         /// <summary>
         /// Holds one of the VER_NT_ product types, compared in the switches of the static
         /// constructor.
         /// </summary>
         public byte wProductType;
         public byte wReserved;
      }

      /// <summary>
      /// Sequential mirror of the native SYSTEM_INFO, filled through the out parameter of
      /// GetSystemInfo.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      private struct SYSTEM_INFO
      {
         internal _PROCESSOR_INFO_UNION uProcessorInfo;
         public UInt32 dwPageSize;
         public UIntPtr lpMinimumApplicationAddress;
         public UIntPtr lpMaximumApplicationAddress;
         public UIntPtr dwActiveProcessorMask;
         public UInt32 dwNumberOfProcessors;
         public UInt32 dwProcessorType;
         public UInt32 dwAllocationGranularity;
         public UInt32 dwProcessorLevel;
         public UInt32 dwProcessorRevision;
      }

      /// <summary>
      /// Explicit layout overlays the 32-bit dwOemId with the 16-bit architecture and reserved
      /// fields at byte offsets 0 and 2, so the same bytes can be read either way.
      /// </summary>
      [StructLayout(LayoutKind.Explicit)]
      private struct _PROCESSOR_INFO_UNION
      {
         [FieldOffset(0)]
         internal UInt32 dwOemId;
         [FieldOffset(0)]
         internal UInt16 wProcessorArchitecture;
         [FieldOffset(2)]
         internal UInt16 wReserved;
      }

      /// <summary>
      /// Edition codes as GetProductInfo reports them. The values are fixed by that API, so members
      /// must not be renumbered.
      /// </summary>
      private enum ProductType
      {
         PRODUCT_UNDEFINED = 0x00000000,
         PRODUCT_ULTIMATE = 0x00000001,
         PRODUCT_HOME_BASIC = 0x00000002,
         PRODUCT_HOME_PREMIUM = 0x00000003,
         PRODUCT_ENTERPRISE = 0x00000004,
         PRODUCT_HOME_BASIC_N = 0x00000005,
         PRODUCT_BUSINESS = 0x00000006,
         PRODUCT_STANDARD_SERVER = 0x00000007,
         PRODUCT_DATACENTER_SERVER = 0x00000008,
         PRODUCT_SMALLBUSINESS_SERVER = 0x00000009,
         PRODUCT_ENTERPRISE_SERVER = 0x0000000A,
         PRODUCT_STARTER = 0x0000000B,
         PRODUCT_DATACENTER_SERVER_CORE = 0x0000000C,
         PRODUCT_STANDARD_SERVER_CORE = 0x0000000D,
         PRODUCT_ENTERPRISE_SERVER_CORE = 0x0000000E,
         PRODUCT_ENTERPRISE_SERVER_IA64 = 0x0000000F,
         PRODUCT_BUSINESS_N = 0x00000010,
         PRODUCT_WEB_SERVER = 0x00000011,
         PRODUCT_CLUSTER_SERVER = 0x00000012,
         PRODUCT_HOME_SERVER = 0x00000013,
         PRODUCT_STORAGE_EXPRESS_SERVER = 0x00000014,
         PRODUCT_STORAGE_STANDARD_SERVER = 0x00000015,
         PRODUCT_STORAGE_WORKGROUP_SERVER = 0x00000016,
         PRODUCT_STORAGE_ENTERPRISE_SERVER = 0x00000017,
         PRODUCT_SERVER_FOR_SMALLBUSINESS = 0x00000018,
         PRODUCT_SMALLBUSINESS_SERVER_PREMIUM = 0x00000019,
         PRODUCT_HOME_PREMIUM_N = 0x0000001A,
         PRODUCT_ENTERPRISE_N = 0x0000001B,
         PRODUCT_ULTIMATE_N = 0x0000001C,
         PRODUCT_WEB_SERVER_CORE = 0x0000001D,
         PRODUCT_MEDIUMBUSINESS_SERVER_MANAGEMENT = 0x0000001E,
         PRODUCT_MEDIUMBUSINESS_SERVER_SECURITY = 0x0000001F,
         PRODUCT_MEDIUMBUSINESS_SERVER_MESSAGING = 0x00000020,
         PRODUCT_SERVER_FOUNDATION = 0x00000021,
         PRODUCT_SERVER_FOR_SMALLBUSINESS_V = 0x00000023,  // Server for SBS without Hyper-V
         PRODUCT_STANDARD_SERVER_V = 0x00000024,  // Server Standard without Hyper-V
         PRODUCT_DATACENTER_SERVER_V = 0x00000025,  // Server Datacenter without Hyper-V
         PRODUCT_ENTERPRISE_SERVER_V = 0x00000026,  // Server Enterprise without Hyper-V
         PRODUCT_DATACENTER_SERVER_CORE_V = 0x00000027,  // Server Datacenter without Hyper-V(core installation)
         PRODUCT_STANDARD_SERVER_CORE_V = 0x00000028,  // Server Standard without Hyper-V(core installation)
         PRODUCT_ENTERPRISE_SERVER_CORE_V = 0x00000029,  // Server Enterprise without Hyper-V(core installation)
         PRODUCT_HYPERV = 0x0000002A,
      }

      /// <summary>
      /// Turns a product code into edition text only for major 6 with minor 0, 1 or 2. Any other
      /// version, and any code without a case, returns an empty string.
      /// </summary>
      private static string GetProductName(int major, int minor, ProductType productType)
      {
         if (major == 6)
         {
            if (minor == 0 || minor == 1 || minor == 2)
            {
               switch (productType)
               {
                  // Undefined gives the same empty text as the fall-through at the end.
                  case ProductType.PRODUCT_UNDEFINED:
                     return string.Empty;
                  case ProductType.PRODUCT_ULTIMATE:
                     return "Ultimate";
                  case ProductType.PRODUCT_HOME_BASIC:
                     return "Home Basic";
                  case ProductType.PRODUCT_HOME_PREMIUM:
                     return "Home Premium";
                  case ProductType.PRODUCT_ENTERPRISE:
                     return "Enterprise";
                  case ProductType.PRODUCT_HOME_BASIC_N:
                     return "Home Basic N";
                  case ProductType.PRODUCT_BUSINESS:
                     // The same code reads Business for minor 0 and Professional for minor 1 or 2,
                     // e.g. GetProductName(6, 2, PRODUCT_BUSINESS) returns Professional.
                     return minor == 0 ? "Business" : "Professional";
                  case ProductType.PRODUCT_STANDARD_SERVER:
                     return "Standard";
                  case ProductType.PRODUCT_DATACENTER_SERVER:
                     return "Datacenter";
                  case ProductType.PRODUCT_SMALLBUSINESS_SERVER:
                     return "Small Business";
                  case ProductType.PRODUCT_ENTERPRISE_SERVER:
                     // The workstation and server enterprise codes both give Enterprise; the name
                     // appended by the caller tells the two apart.
                     return "Enterprise";
                  case ProductType.PRODUCT_STARTER:
                     return "Starter";
                  case ProductType.PRODUCT_DATACENTER_SERVER_CORE:
                     return "Datacenter Core";
                  case ProductType.PRODUCT_STANDARD_SERVER_CORE:
                     return "Standard Core";
                  case ProductType.PRODUCT_ENTERPRISE_SERVER_CORE:
                     return "Enterprise Core";
                  case ProductType.PRODUCT_ENTERPRISE_SERVER_IA64:
                     return "Enterprise for Itanium-based Systems";
                  case ProductType.PRODUCT_BUSINESS_N:
                     return "Business N";
                  case ProductType.PRODUCT_WEB_SERVER:
                     return "Web";
                  case ProductType.PRODUCT_CLUSTER_SERVER:
                     return "Compute Cluster";
                  case ProductType.PRODUCT_HOME_SERVER:
                     return "Home";
                  case ProductType.PRODUCT_STORAGE_EXPRESS_SERVER:
                     return "Storage Express";
                  case ProductType.PRODUCT_STORAGE_STANDARD_SERVER:
                     return "Storage";
                  case ProductType.PRODUCT_STORAGE_WORKGROUP_SERVER:
                     return "Workgroup";
                  case ProductType.PRODUCT_STORAGE_ENTERPRISE_SERVER:
                     return "Storage Enterprise";
                  case ProductType.PRODUCT_SERVER_FOR_SMALLBUSINESS:
                     return "Essential Server Solutions";
                  case ProductType.PRODUCT_SMALLBUSINESS_SERVER_PREMIUM:
                     return "Small Business Premium";
                  case ProductType.PRODUCT_HOME_PREMIUM_N:
                     return "Home Premium N";
                  case ProductType.PRODUCT_ENTERPRISE_N:
                     return "Enterprise N";
                  case ProductType.PRODUCT_ULTIMATE_N:
                     return "Ultimate N";
                  case ProductType.PRODUCT_WEB_SERVER_CORE:
                     return "Web Core";
                  case ProductType.PRODUCT_MEDIUMBUSINESS_SERVER_MANAGEMENT:
                     return "Essential Business Server Management";
                  case ProductType.PRODUCT_MEDIUMBUSINESS_SERVER_SECURITY:
                     return "Essential Business Server Security";
                  case ProductType.PRODUCT_MEDIUMBUSINESS_SERVER_MESSAGING:
                     return "Essential Business Server Messaging";
                  case ProductType.PRODUCT_SERVER_FOUNDATION:
                     return "Foundation";
                  case ProductType.PRODUCT_SERVER_FOR_SMALLBUSINESS_V:
                     // The _V variants put their without phrase before the edition word, so the
                     // whole phrase lands at the start of the edition text.
                     return "without Hyper-V Essential Server Solutions";
                  case ProductType.PRODUCT_STANDARD_SERVER_V:
                     return "without Hyper-V Standard";
                  case ProductType.PRODUCT_DATACENTER_SERVER_V:
                     return "without Hyper-V Datacenter";
                  case ProductType.PRODUCT_ENTERPRISE_SERVER_V:
                     return "without Hyper-V Enterprise";
                  case ProductType.PRODUCT_DATACENTER_SERVER_CORE_V:
                     return "without Hyper-V Datacenter Core";
                  case ProductType.PRODUCT_STANDARD_SERVER_CORE_V:
                     return "without Hyper-V Standard Core";
                  case ProductType.PRODUCT_ENTERPRISE_SERVER_CORE_V:
                     return "without Hyper-V Enterprise Core";
                  case ProductType.PRODUCT_HYPERV:
                     return "Hyper-V";
               }
            }
         }
         // Reached for major versions other than 6, for minors other than 0 to 2, and for codes
         // with no case.
         return "";
      }

      /// <summary>The system version</summary>
      public static Version Version
      {
         get
         {
            // Read fresh from Environment.OSVersion on each call, not from the GetVersionEx result
            // that the static constructor used.
            return Environment.OSVersion.Version;
         }
      }

      /// <summary>The os service pack installed</summary>
      public static string ServicePack
      {
         get
         {
            // Also read from Environment.OSVersion on every call; no native call is involved.
            return Environment.OSVersion.ServicePack;
         }
      }

      // the installed os edition as via what we can access 

      private static readonly string edition;

      /// <summary>The os version as list of editions concatenated</summary>
      public static string Edition
      {
         get
         {
            // Set once by the static constructor. It is empty unless an NT branch there appended
            // something, and it can hold several parts joined with no separator.
            return edition;
         }
      }

      // the installed os as distinguished name

      private static readonly string name;

      /// <summary>The os version as current known name (i.e. Windows Seven)</summary>
      public static string Name
      {
         get
         {
            // Set once by the static constructor, and empty for any version without a branch
            // there, e.g. major 10.
            return name;
         }
      }

      // environment

      private static readonly bool debug;

      /// <summary>
      /// Runs once, before the first access to any static member. Name and edition are built in
      /// separate builders and copied into the read-only fields at the end, even when no branch
      /// appended anything.
      /// </summary>
      static WindowsVersion()
      {
         StringBuilder _edition = new StringBuilder();
         StringBuilder _name = new StringBuilder();

         //  1) code based on: http://stackoverflow.com/questions/2819934/detect-windows-7-in-c-sharp-windows-forms
         //  2) also contribution from http://msdn.microsoft.com/en-us/library/windows/desktop/ms724833(v=vs.85).aspx

         if (Environment.OSVersion.Platform == PlatformID.Win32NT)
         {
            OSVERSIONINFOEX osversioninfo = new OSVERSIONINFOEX();
            osversioninfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            // Only assigned on NT-family platforms; elsewhere it keeps the default false.
            debug = GetSystemMetrics(SM_DEBUG);

            // On failure neither builder is touched, so Name and Edition both come out empty.
            if (GetVersionEx(ref osversioninfo))
            {
               // Branches on the major version; any major other than 4, 5 or 6 appends nothing to
               // either builder.
               switch (osversioninfo.dwMajorVersion)
               {
                  case 4:
                     // ==================================================
                     // these versions are no longer supported
                     // (but there might be other products instead)
                     // ==================================================

                     {
                        _name.Append("Windows NT 4.0");

                        // NT 4.0 edition: Workstation, or Server with Enterprise Edition added
                        // when that suite bit is set. Any other product type leaves the edition
                        // empty.
                        switch (osversioninfo.wProductType)
                        {
                           case VER_NT_WORKSTATION:
                              _edition.Append("Workstation");
                              break;
                           case VER_NT_DOMAIN_CONTROLLER:
                           case VER_NT_SERVER:
                              _edition.Append("Server");
                              if ((osversioninfo.wSuiteMask & VER_SUITE_ENTERPRISE) == VER_SUITE_ENTERPRISE)
                                 _edition.Append(" Enterprise Edition");

                              break;
                        }
                        break;
                     }

                  case 5:

                     // ==================================================
                     // these versions are no longer supported
                     // (but there might be other products instead)
                     // ==================================================

                     {
                        // Major 5 splits by minor 0, 1 and 2; any other minor appends nothing.
                        switch (osversioninfo.dwMinorVersion)
                        {
                           case 0:
                              _name.Append("Windows 2000");
                              switch (osversioninfo.wProductType)
                              {
                                 case VER_NT_WORKSTATION:
                                    _edition.Append("Professional");
                                    break;
                                 case VER_NT_DOMAIN_CONTROLLER:
                                 case VER_NT_SERVER:
                                    // Datacenter is tested before Enterprise, so a mask with both
                                    // bits reads Datacenter Server.
                                    if ((osversioninfo.wSuiteMask & VER_SUITE_DATACENTER) == VER_SUITE_DATACENTER)
                                       _edition.Append("Datacenter Server");
                                    else if ((osversioninfo.wSuiteMask & VER_SUITE_ENTERPRISE) == VER_SUITE_ENTERPRISE)
                                       _edition.Append("Advanced Server");
                                    else
                                       _edition.Append("Server");
                                    break;
                              }
                              break;
                           case 1:
                              _name.Append("Windows XP");

                              if ((osversioninfo.wSuiteMask & VER_SUITE_PERSONAL) == VER_SUITE_PERSONAL)
                                 _edition.Append("Home Edition");

                              // The Tablet PC, Starter, Embedded and Professional cases are
                              // checked only when the media center metric is false, and in that
                              // order, so the first one that holds is the only one appended.
                              if (GetSystemMetrics(SM_MEDIACENTER))
                              {
                                 _edition.Append("Media Center Edition");

                                 // A year suffix comes from the media center shell's file version.
                                 // Build 2600 with a private part of 1217 or more gets the later
                                 // suffix, and one below 1217 the earlier suffix. Build 2700 or
                                 // more gets a third suffix, while a missing file or any other
                                 // build adds none.
                                 FileInfo file = new FileInfo(Environment.ExpandEnvironmentVariables(@"%windir%\ehome\ehShell.exe"));
                                 if (file.Exists)
                                 {
                                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(file.FullName);

                                    // version list:
                                    // http://support.microsoft.com/kb/900486
                                    // http://social.technet.microsoft.com/wiki/contents/articles/12072.windows-xp-media-center-edition-update-rollup-history.aspx#Version_Information

                                    if (info.FileBuildPart == 2600)
                                    {
                                       if (info.FilePrivatePart >= 1217)
                                          _edition.Append(" 2004");
                                       else
                                          _edition.Append(" 2002");
                                    }
                                    else if (info.FileBuildPart >= 2700)
                                       _edition.Append(" 2005");
                                 }
                              }
                              else if (GetSystemMetrics(SM_TABLETPC))
                                 _edition.Append("Tablet PC Edition");
                              else if (GetSystemMetrics(SM_STARTER))
                                 _edition.Append("Starter Edition");
                              else if ((osversioninfo.wSuiteMask & VER_SUITE_EMBEDDEDNT) == VER_SUITE_EMBEDDEDNT)
                                 _edition.Append("Embedded");
                              else
                                 _edition.Append("Professional");

                              break;
                           case 2:
                              {
                                 SYSTEM_INFO sysInfo;
                                 // The architecture is needed here because the minor 2 editions
                                 // are worded differently on IA64 and AMD64.
                                 GetSystemInfo(out sysInfo);

                                 switch (osversioninfo.wProductType)
                                 {
                                    // A workstation on 5.2 is reported under the XP name as
                                    // Professional, plus an architecture suffix; a domain
                                    // controller is handled like a server below.
                                    case VER_NT_WORKSTATION:
                                       _name.Append("Windows XP");
                                       _edition.Append("Professional");
                                       if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_IA64)
                                          _edition.Append(" for Itanium-based Systems");
                                       else if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64)
                                          _edition.Append(" x64 Edition");
                                       break;
                                    case VER_NT_DOMAIN_CONTROLLER:
                                    case VER_NT_SERVER:
                                       _name.Append("Windows Server 2003");

                                       // The R2 flag extends the name, not the edition.
                                       if (GetSystemMetrics(SM_SERVERR2))
                                          _name.Append(" R2");

                                       // Suite bits are tried in the order Datacenter, Enterprise,
                                       // Blade, Compute Cluster, with Standard when none is set.
                                       // Each of these picks an IA64, an AMD64 or a plain wording.
                                       if ((osversioninfo.wSuiteMask & VER_SUITE_DATACENTER) == VER_SUITE_DATACENTER)
                                       {
                                          if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_IA64)
                                             _edition.Append("Datacenter Edition for Itanium-based Systems");
                                          else if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64)
                                             _edition.Append("Datacenter x64 Edition");
                                          else
                                             _edition.Append("Datacenter Edition");
                                       }
                                       else if ((osversioninfo.wSuiteMask & VER_SUITE_ENTERPRISE) == VER_SUITE_ENTERPRISE)
                                       {
                                          if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_IA64)
                                             _edition.Append("Enterprise Edition for Itanium-based Systems");
                                          else if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64)
                                             _edition.Append("Enterprise x64 Edition");
                                          else
                                             _edition.Append("Enterprise Edition");
                                       }
                                       else if ((osversioninfo.wSuiteMask & VER_SUITE_BLADE) == VER_SUITE_BLADE)
                                       {
                                          if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_IA64)
                                             _edition.Append("Web Edition for Itanium-based Systems");
                                          else if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64)
                                             _edition.Append("Web x64 Edition");
                                          else
                                             _edition.Append("Web Edition");
                                       }
                                       else if ((osversioninfo.wSuiteMask & VER_SUITE_COMPUTE_SERVER) == VER_SUITE_COMPUTE_SERVER)
                                       {
                                          if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_IA64)
                                             _edition.Append("Compute Cluster Edition for Itanium-based Systems");
                                          else if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64)
                                             _edition.Append("Compute Cluster x64 Edition");
                                          else
                                             _edition.Append("Compute Cluster Edition");
                                       }
                                       else
                                       {
                                          if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_IA64)
                                             _edition.Append("Standard Edition for Itanium-based Systems");
                                          else if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64)
                                             _edition.Append("Standard x64 Edition");
                                          else
                                             _edition.Append("Standard Edition");
                                       }
                                       break;
                                 }
                              }
                              break;
                        }
                        break;
                     }

                  // Each of minors 0, 1 and 2 appends a name chosen by product type and an edition
                  // from GetProductName; other minors append nothing.
                  case 6:
                     switch (osversioninfo.dwMinorVersion)
                     {
                        case 0:
                           {
                              SYSTEM_INFO sysInfo;
                              GetSystemInfo(out sysInfo);

                              ProductType productType;
                              GetProductInfo(6, 0, 0, 0, out productType);

                              // A product type that is neither workstation nor server leaves the
                              // name empty, but the edition is still appended below.
                              switch (osversioninfo.wProductType)
                              {
                                 // Vista
                                 case VER_NT_WORKSTATION:
                                    _name.Append("Windows Vista");
                                    break;
                                 // Server 2008
                                 case VER_NT_DOMAIN_CONTROLLER:
                                 case VER_NT_SERVER:
                                    _name.Append("Windows Server 2008");
                                    break;
                              }

                              // Only this minor 0 branch adds an architecture suffix, e.g.
                              // PRODUCT_ULTIMATE on AMD64 gives the edition Ultimate x64 Edition.
                              _edition.Append(GetProductName(6, 0, productType));

                              if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64)
                                 _edition.Append(" x64 Edition");
                              if (sysInfo.uProcessorInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_IA64)
                                 _edition.Append(" for Itanium-based Systems");
                           }
                           break;
                        case 1:
                           {
                              SYSTEM_INFO sysInfo;
                              GetSystemInfo(out sysInfo);

                              ProductType productType;
                              GetProductInfo(6, 1, 0, 0, out productType);

                              switch (osversioninfo.wProductType)
                              {
                                 // 7
                                 case VER_NT_WORKSTATION:
                                    _name.Append("Windows 7");
                                    break;
                                 // Server 2008 R2
                                 case VER_NT_DOMAIN_CONTROLLER:
                                 case VER_NT_SERVER:
                                    _name.Append("Windows Server 2008 R2");
                                    break;
                              }

                              // For minor 1 the edition is the product text alone, with no
                              // architecture suffix.
                              _edition.Append(GetProductName(6, 1, productType));
                           }
                           break;
                        case 2:
                           {
                              SYSTEM_INFO sysInfo;
                              GetSystemInfo(out sysInfo);

                              ProductType productType;
                              GetProductInfo(6, 1, 0, 0, out productType);

                              switch (osversioninfo.wProductType)
                              {
                                 // 8
                                 case VER_NT_WORKSTATION:
                                    _name.Append("Windows 8");
                                    break;
                                 // Server 2012
                                 case VER_NT_DOMAIN_CONTROLLER:
                                 case VER_NT_SERVER:
                                    _name.Append("Windows Server 2012");
                                    break;
                              }

                              // Mapped with minor 2, so PRODUCT_BUSINESS reads Professional here.
                              _edition.Append(GetProductName(6, 2, productType));
                           }
                           break;
                     }
                     break;
               }
            }
         }

         // Copied once into the read-only fields, so every later read of Name and Edition returns
         // these same strings.
         edition = _edition.ToString();
         name = _name.ToString();
      }
   }
}
