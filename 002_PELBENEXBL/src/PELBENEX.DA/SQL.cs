/*
 * Opens MySQL connections from strings stored in AppSettings and runs parameterized queries into
 * DataTables; the caller owns and disposes the open connection.
 */
using System.Collections;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace PELBENEX.DA
{
    public static class SQL
    {
        public static MySqlConnection GetConnection(string name)
        {
            var conn = new MySqlConnection(ConfigurationManager.AppSettings[name]);
            conn.Open();
            return conn;
        }

        public static DataTable RunQuery(string sql, ArrayList values, MySqlConnection connection, MySqlTransaction transaction)
        {
            using (var cmd = new MySqlCommand(sql, connection, transaction))
            {
                // Values bind by position as @p1, @p2 and so on, so WHERE Id = @p1 with [5]
                // queries id 5; a null list binds none.
                for (int i = 0; values != null && i < values.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                var dt = new DataTable();
                using (var reader = cmd.ExecuteReader())
                    dt.Load(reader);
                return dt;
            }
        }
    }
}
