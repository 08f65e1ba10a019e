using System;
using System.Configuration;
using System.Data;
using Npgsql;

namespace QuasaLia.WADAL
{
    /// <summary>
    /// Runs SQL on the PostgreSQL database of the connection string "WADB". The values of a
    /// statement are handed in order and named @p0, @p1, ... in its text.
    /// </summary>
    public static class DbHelperSQL
    {
        public static DataSet Query(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["WADB"].ConnectionString))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(Command(sql, conn, values)))
            {
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        public static int ExecuteSql(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["WADB"].ConnectionString))
            {
                conn.Open();
                return Command(sql, conn, values).ExecuteNonQuery();
            }
        }

        private static NpgsqlCommand Command(string sql, NpgsqlConnection conn, object[] values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
