/*
 * Pairs a tested path with the result of the file access test command for it. The only constructor
 * takes both values, and the data contract serializer does not need a parameterless one.
 */
using Melretro.SQLsafe.Application.ManagementCommands;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class FileAccessValidationResult
    {
        public FileAccessValidationResult(string path, TestFileAccessCommandResult commandResult)
        {
            Path = path;
            Result = commandResult;
        }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public TestFileAccessCommandResult Result { get; set; }
    }
}
