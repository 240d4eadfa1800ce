/*
 * Runs MySQL commands through static helpers that all follow one pattern. PrepareCommand opens the
 * caller's connection if needed and binds the text, type and parameters to a new command. Each
 * Execute method then runs that command in its own way. ExecuteDataTable and ExecuteDataView build
 * on ExecuteDataSet. The connection string is decoded once and cached for the AppDomain.
 */
using System;
using System.Data;
using System.Configuration;
using MySql.Data.MySqlClient;

namespace Utility
{
    /// <summary>
    /// MySql 数据库访问类，写法同 SQLiteHelper。
    /// </summary>
    public class MyHelper
    {
        /// <summary>
        /// Key handed to the Vector decryption when Encrypt is "Vector"; the stored connection
        /// string must have been encrypted with the same key.
        /// </summary>
        private static readonly string key = "YOUR_KEY_HERE";
        private static string _connStr = string.Empty;
        /// <summary>
        /// Once set, later reads return the cached string, so a config change after the first read
        /// has no effect until the AppDomain restarts.
        /// </summary>
        private static bool init = false;
        public static string ConnectionString
        {
            get
            {
                if (init) return _connStr;
                // A connection string entry named MySql must exist, or this line throws before any
                // decoding.
                string connStr = ConfigurationManager.ConnectionStrings["MySql"].ConnectionString;
                // Any other value, including a missing Encrypt setting (null), falls to the
                // default and uses the stored text as it stands.
                switch (ConfigurationManager.AppSettings["Encrypt"])
                {
                    case "Base64":
                        _connStr = Encryption.Encryption.Base64_Decrypt(connStr, true);
                        break;
                    case "Vector":
                        _connStr = Encryption.Encryption.Vector_Decrypt(connStr, key);
                        break;
                    default:
                        _connStr = connStr;
                        break;
                }
                init = true;
                return _connStr;
            }
        }

        public static int ExecuteNonQuery(MySqlConnection connection, CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            PrepareCommand(cmd, connection, cmdType, cmdText, commandParameters);
            // Returns the affected-row count reported by the server.
            int val = cmd.ExecuteNonQuery();
            // Clears the parameters so the caller's MySqlParameter objects are detached from this
            // command and can be added to another one.
            cmd.Parameters.Clear();
            return val;
        }

        public static object ExecuteScalar(MySqlConnection connection, CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            PrepareCommand(cmd, connection, cmdType, cmdText, commandParameters);
            // First column of the first row; null when the query returns no rows.
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }

        public static MySqlDataReader ExecuteReader(MySqlConnection connection, CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            try
            {
                PrepareCommand(cmd, connection, cmdType, cmdText, commandParameters);
                // With CloseConnection, closing the returned reader also closes the connection, so
                // the caller must close the reader and should not reuse the connection afterwards.
                MySqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return dr;
            }
            catch
            {
                // On failure the connection is closed before rethrowing, even if the caller had
                // opened it.
                connection.Close();
                throw;
            }
        }

        public static DataSet ExecuteDataSet(MySqlConnection connection, CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            MySqlDataAdapter da = new MySqlDataAdapter();
            try
            {
                PrepareCommand(cmd, connection, cmdType, cmdText, commandParameters);
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                // Fill leaves an already open connection open, so after success the connection
                // stays open for the caller to close.
                da.Fill(ds);
                return ds;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public static DataTable ExecuteDataTable(MySqlConnection connection, CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            DataSet ds = ExecuteDataSet(connection, cmdType, cmdText, commandParameters);
            // A statement that yields no result set, such as an update, leaves zero tables, and
            // null is returned instead of an empty table.
            if (ds != null && ds.Tables.Count > 0)
                return ds.Tables[0];
            return null;
        }

        public static DataView ExecuteDataView(MySqlConnection connection, CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            DataTable dt = ExecuteDataTable(connection, cmdType, cmdText, commandParameters);
            return dt == null ? null : dt.DefaultView;
        }

        private static void PrepareCommand(MySqlCommand cmd, MySqlConnection conn, CommandType cmdType, string cmdText, MySqlParameter[] cmdParms)
        {
            // Opens only a connection that is not already open; no method here closes it on
            // success.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = cmdType;
            // A params call with no arguments passes an empty array, and an explicit null is
            // skipped here.
            if (cmdParms != null)
            {
                foreach (MySqlParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }
    }
}
