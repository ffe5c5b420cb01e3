/*
 * Pairs a string Key with a string Value, as plain data with no checks.
 */
namespace Melretro.SQLsafe.Common.Models
{
    public class RestoreAsFile
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
