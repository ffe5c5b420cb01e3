/*
 * FatalCrashDump first logs the fatal exception object, then makes sure the log folder exists and
 * writes a dump named after the application and the local time, to the second. The native call
 * gets the current thread's id and exception pointers, full memory plus handle, unloaded-module
 * and thread data, and a file opened for this process alone. A false return becomes a
 * Win32Exception built from the last Win32 error, which the same catch logs like any other
 * failure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using TracerX;

namespace Melretro.CoreServices.Common.Diagnostics
{
    /// <summary>
    /// Writes a crash dump of this process (dbghelp MiniDumpWriteDump) beside the log files. Any
    /// failure, e.g. where dbghelp does not exist, is only logged.
    /// </summary>
    public static class MiniDump
    {
        /// <summary>
        /// Sequential layout with 4-byte packing matches the native structure that dbghelp reads
        /// through the ref parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MINIDUMP_EXCEPTION_INFORMATION
        {
            public uint ThreadId;
            public IntPtr ExceptionPointers;
            /// <summary>
            /// Zero tells dbghelp that the exception pointers belong to this process.
            /// </summary>
            public int ClientPointers;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a failed dump call returned
        /// false.
        /// </summary>
        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeFileHandle hFile, MiniDumpType dumpType,
            ref MINIDUMP_EXCEPTION_INFORMATION exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        /// <summary>
        /// The native id of the calling thread, which the exception information must name.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        public static void FatalCrashDump(Logger logger, string appName, object exceptionObject)
        {
            try
            {
                logger.ErrorFormat("A fatal error occured in {0}. Writing a crash dump. Diagnostic information follows.\n{1}", appName, exceptionObject);

                Directory.CreateDirectory(Logger.DefaultBinaryFile.Directory);
                string path = Path.Combine(Logger.DefaultBinaryFile.Directory, string.Format("{0}_{1:yyyyMMddHHmmss}.dmp", appName, DateTime.Now));

                var info = new MINIDUMP_EXCEPTION_INFORMATION
                {
                    ThreadId = GetCurrentThreadId(),
                    ExceptionPointers = Marshal.GetExceptionPointers(),
                    ClientPointers = 0
                };
                using (var process = Process.GetCurrentProcess())
                using (var file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    if (!MiniDumpWriteDump(process.Handle, (uint)process.Id, file.SafeFileHandle,
                            MiniDumpType.WithFullMemory | MiniDumpType.WithHandleData | MiniDumpType.WithUnloadedModules | MiniDumpType.WithThreadInfo,
                            ref info, IntPtr.Zero, IntPtr.Zero))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                logger.ErrorFormat("Crash dump written to {0}", path);
            }
            catch (Exception e)
            {
                ExceptionLogger.Log(logger, "Unable to write the crash dump.", e);
            }
        }
    }
}
