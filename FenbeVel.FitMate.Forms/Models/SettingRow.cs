/*
 * One setting as text, keyed by its Settings property name.
 */
using SQLite;

namespace FenbeVel.FitMate.Forms.Models
{
    public class SettingRow
    {
        [PrimaryKey]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
