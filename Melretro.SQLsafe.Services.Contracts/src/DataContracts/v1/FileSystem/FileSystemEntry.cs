/*
 * Represents a file system node that can hold nested child entries, forming a tree through Childs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.FileSystem
{
    [DataContract]
    public class FileSystemEntry
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public bool IsFolder { get; set; }

        [DataMember]
        public List<FileSystemEntry> Childs { get; set; }

        /// <summary>
        /// This overload always marks the entry as a folder. Both constructors start Childs empty,
        /// so children can be added at once without a null check.
        /// </summary>
        public FileSystemEntry(string path, string name)
        {
            Path = path;
            Name = name;
            Childs = new List<FileSystemEntry>();
            IsFolder = true;
        }

        public FileSystemEntry(string path, string name, bool isFolder)
        {
            Path = path;
            Name = name;
            IsFolder = isFolder;
            Childs = new List<FileSystemEntry>();
        }
    }
}
