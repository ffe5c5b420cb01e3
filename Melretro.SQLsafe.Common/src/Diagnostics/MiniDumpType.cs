using System;
using System.Collections.Generic;

namespace Melretro.SQLsafe.Common.Diagnostics
{
    //===================================================================
    // Type: MiniDumpType
    /// <summary>
    /// Defines the type
    /// </summary>
    internal enum MiniDumpType
    {
        /// <summary>
        /// Gets the RVA and size of each memory range read
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Includes the data in the sections of all loaded modules
        /// </summary>
        WithDataSegs = 1,
        /// <summary>
        /// All contents of the memory of the process.
        /// </summary>
        WithFullMemory = 2,
        /// <summary>
        /// Includes a list of unique handles
        /// </summary>
        WithHandleData = 4,
        /// <summary>
        /// Stack and backing store memory should be scanned for pointer references to modules
        /// </summary>
        FilterMemory = 8,
        /// <summary>
        /// Stack and backing store memory should be scanned for references to all modules
        /// </summary>
        ScanMemory = 16,
        /// <summary>
        /// Modules that were loaded and then unloaded will be searched for memory references
        /// </summary>
        WithUnloadedModules = 32,
        /// <summary>
        /// Includes all memory within the virtual address space that has a desceding state specified by the page input buffer
        /// </summary>
        WithIndirectlyReferencedMemory = 64,
        /// <summary>
        /// Limits the amount of file path information for loaded modules
        /// </summary>
        FilterModulePaths = 128,
        /// <summary>
        /// Include a list of all threads, all handles, and process token information
        /// </summary>
        WithProcessThreadData = 256,
        /// <summary>
        /// Contents of memory regions which are private, readable, and writable within the target process
        /// </summary>
        WithPrivateReadWriteMemory = 512,
        /// <summary>
        /// Same as on except that it does get relocated section information, handle trace, or module headers
        /// </summary>
        WithoutOptionalData = 1024,
        /// <summary>
        /// Memory mappage info for use by Microsoft Report Center(CER)
        /// </summary>
        WithFullMemoryInfo = 2048,
        /// <summary>
        /// Stores all thread state and can be used to display thread state
        /// </summary>
        WithThreadInfo = 4096,
        /// <summary>
        /// Each code page(segment)
        /// </summary>
        WithCodeSegs = 8192,
        /// <summary>
        /// Each auxiliary state type
        /// </summary>
        WithoutAuxiliaryState=16384,
        /// <summary>
        /// All auxiliary state
        /// </summary>
        WithFullAuxiliaryState = 32768
    }

}//END namespace Melretro.SQLsafe.Common.Diagnostics
