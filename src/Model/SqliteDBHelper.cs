using System.Data;
using System.Data.SQLite;
using System.IO;

namespace DorsaLor.Model
{
    /// <summary>
    /// One shared connection on GlobalParam.ConnectionString, opened on first use; commands and
    /// queries run under lockObj.
    /// </summary>
    public class SqliteDBHelper
    {
        public static readonly object lockObj = new object();
        private static SQLiteConnection connection;

        public static SQLiteConnection Connection
        {
            get
            {
                lock (lockObj)
                {
                    if (connection == null)
                    {
                        connection = new SQLiteConnection(GlobalParam.ConnectionString);
                        connection.Open();
                    }
                    return connection;
                }
            }
        }

        /// <summary>
        /// Drops the old connection and makes sure the DB file's folder exists. The file itself is
        /// not opened, so PrepareDB can still tell a new store from an existing one.
        /// </summary>
        public static void resetConnect()
        {
            lock (lockObj)
            {
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
                Directory.CreateDirectory(GlobalParam.DBFile.Substring(0, GlobalParam.DBFile.LastIndexOfAny(new[] { '\\', '/' })));
            }
        }

        public static int ExecuteCommand(string sql)
        {
            lock (lockObj)
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, Connection))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public static DataTable GetDataSet(string sql)
        {
            lock (lockObj)
            {
                DataTable dt = new DataTable();
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, Connection))
                {
                    adapter.Fill(dt);
                }
                return dt;
            }
        }
    }
}
