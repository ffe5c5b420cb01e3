/*
 * Pairs a string Key with an integer Value, as plain data with no validation.
 */
namespace Melretro.SQLsafe.Common.Models
{
    public class ChoosedBackup
    {
        public string Key { get; set; }
        public int Value { get; set; }
    }
}
