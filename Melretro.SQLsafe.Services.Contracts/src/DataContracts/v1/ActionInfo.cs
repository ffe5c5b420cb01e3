/*
 * Carries the fields that every action shares over a data contract: its backup set identity, its
 * files, its database files and a storage options string. Assigning StorageOptions also parses the
 * string into StorageOptionsDictionary. The string and the dictionary therefore agree only when
 * the setter is used, and the deserialization hook makes sure the dictionary exists before the
 * serializer calls that setter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class ActionInfo
    {
        private const char StorageOptionsDelimiter = '|';
        private const char StorageOptionsPairsDelimiter = '=';

        private Dictionary<string, string> _storageOptionsDictionary = new Dictionary<string, string>();

        /// <summary>
        /// The data contract serializer skips constructors and field initializers. Without this
        /// hook the dictionary would be null when the StorageOptions setter runs during
        /// deserialization.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _storageOptionsDictionary = new Dictionary<string, string>();
        }

        private string _storageOptions;

        [DataMember]
        public string StorageOptions
        {
            get { return _storageOptions; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Splits the string into pairs on '|' and each pair on '='. For example,
                    // "a=1|b=2" adds a→1 and b→2, while "c" or "a=1=2" does not give exactly two
                    // parts and is skipped. Entries are only ever added, so a repeated key makes
                    // Add throw, and keys from an earlier assignment stay in the dictionary.
                    string[] storageOptions = value.Split(StorageOptionsDelimiter);
                    foreach (string storageOption in storageOptions)
                    {
                        string[] pair = storageOption.Split(StorageOptionsPairsDelimiter);
                        if (pair.Length == 2)
                        {
                            _storageOptionsDictionary.Add(pair[0], pair[1]);
                        }
                    }
                }
                // The raw string is stored as given. A null or empty value leaves the dictionary
                // unchanged.
                _storageOptions = value;
            }
        }

        [DataMember]
        public List<ActionFile> Files { get; set; }

        [DataMember]
        public List<DatabaseFileInfo> DatabaseFiles { get; set; }

        [DataMember]
        public Dictionary<string, string> StorageOptionsDictionary
        {
            get { return _storageOptionsDictionary; }
        }

        [DataMember]
        public int ActionId { get; set; }

        [DataMember]
        public Guid BackupSetGuid { get; set; }

        [DataMember]
        public string BackupSetName { get; set; }

        [DataMember]
        public string BackupSetDescription { get; set; }

        [DataMember]
        public int BackupSetIndex { get; set; }

        [DataMember]
        public string StorageIdentifier { get; set; }

        /// <summary>
        /// Creates the list on first use, so callers can add a file without checking DatabaseFiles
        /// for null.
        /// </summary>
        public void AddDatabaseFile(DatabaseFileInfo databaseFileInfo)
        {
            if (DatabaseFiles == null)
            {
                DatabaseFiles = new List<DatabaseFileInfo>();
            }
            DatabaseFiles.Add(databaseFileInfo);
        }
    }
}
