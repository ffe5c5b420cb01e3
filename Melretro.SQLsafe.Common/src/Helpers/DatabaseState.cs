/*
 * Holds one database status row from a SqlDataReader, copying name, state and state_desc at the
 * reader's current row.
 */
using System.Data.SqlClient;

using Melretro.SQLsafe.Common.Extensions;

namespace Melretro.SQLsafe.Common.Helpers
{
    public class DatabaseState
    {
        public string Name { get; private set; }
        public int State { get; private set; }
        public string StateDescription { get; private set; }

        public bool Online
        {
            get { return State == 0; }
        }

        /// <summary>
        /// The reader must already be positioned on a row.
        /// </summary>
        public DatabaseState(SqlDataReader r)
        {
            Name = r.ReadColumn<string>("name");
            State = r.ReadColumn<int>("state");
            StateDescription = r.ReadColumn<string>("state_desc");
        }
    }
}
