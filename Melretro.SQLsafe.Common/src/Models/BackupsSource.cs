/*
 * A mutable data holder made of public get/set properties with no validation; only the constructor
 * does any work, and several members are typed as object, so they accept any value.
 */
using System;
using System.Collections.Generic;

namespace Melretro.SQLsafe.Common.Models
{
    public class BackupsSource
    {
        public BackupsSource()
        {
            // Files starts as an empty list so callers can add entries right away, but the public
            // setter can still replace it, including with null.
            Files = new List<File>();
        }

        public int sourceOriginValue { get; set; }
		public int SourceOrigin { get; set; }
        public int InstanceId { get; set; }
        public object FileSystemUser { get; set; }
        public object FileSystemPassword { get; set; }
        public List<File> Files { get; set; }
        public string DatabaseIds { get; set; }
        public DateTime? From { get; set; }
        public string ConfigFile { get; set; }
        public string TcpServerAddress { get; set; }
        public int TcpPort { get; set; }
        public string ClientOwnerPassword { get; set; }
        public string ClientNode { get; set; }
        public object CloudConfig { get; set; }
        public bool IsOLR { get; set; }
        public object AzureConfig { get; set; }
    }

}
