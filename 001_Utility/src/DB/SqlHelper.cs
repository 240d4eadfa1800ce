/*
 * Runs SQL Server commands through ADO.NET. Each Execute method first hands its command to
 * PrepareCommand, which opens the connection if needed, attaches an optional transaction and adds
 * the parameters. The command then runs as a non-query, a scalar, a reader, or a filled DataSet,
 * DataTable or DataView. The connection string is resolved from the "Sql" entry on first read,
 * decoded according to the Encrypt setting and kept for later calls. A synchronized Hashtable lets
 * callers store parameter arrays under a key and get back fresh clones of them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration;
using Utility.Encryption;
using Utility.Other;
namespace Utility.DB
{
    /// <summary>
    /// SqlHelper类，修改SqlParameterCache类为Hashtable，去掉HASH查询和清理。
    /// </summary>
    public class SqlHelper
    {
        /// <summary>
        /// Maps a caller-chosen key to a parameter array. The Hashtable.Synchronized wrapper routes
        /// concurrent reads and writes through one lock, since the table is static and shared by
        /// all callers.
        /// </summary>
        private static Hashtable parmCache = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Key text handed to Vector_Decrypt when the Encrypt setting is "Vector".
        /// </summary>
        private static readonly string key = "YOUR_KEY_HERE";
        private static string _connStr = string.Empty;
        /// <summary>
        /// Set after the first successful resolution. From then on the getter returns _connStr
        /// without reading configuration again.
        /// </summary>
        private static bool init = false;
        public static string ConnectionString
        {
            get
            {
                if (init) return _connStr;
                string connStr = ConfigurationManager.ConnectionStrings["Sql"].ConnectionString;
                // Encrypt chooses how the stored string is decoded. "Base64" and "Vector" go
                // through the matching Encryption routine, and any other value, including a
                // missing setting, uses the string as written.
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

        public static int ExecuteNonQuery(SqlConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            // The SqlParameter objects are removed from the command after it runs. A parameter
            // that still belongs to one command's collection cannot be added to another, so this
            // lets callers reuse them.
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        public static int ExecuteNonQuery(SqlTransaction trans, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            // The command takes the transaction's own connection, so it runs on the same
            // connection as the transaction.
            PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        public static object ExecuteScalar(SqlConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }

        public static SqlDataReader ExecuteReader(SqlConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                // With CommandBehavior.CloseConnection, closing the returned reader also closes
                // the connection. The caller owns the reader and must close it.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return dr;
            }
            catch
            {
                // When no reader was produced, nothing else would close the connection, so it is
                // closed here before the exception is rethrown.
                connection.Close();
                throw;
            }
        }

        public static DataSet ExecuteDataSet(SqlConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            SqlDataAdapter da = new SqlDataAdapter();
            try
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                // Fill loads every result set the command returns, each as its own table, in
                // order.
                da.Fill(ds);
                return ds;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public static DataTable ExecuteDataTable(SqlConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            SqlDataAdapter da = new SqlDataAdapter();
            try
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                da.Fill(ds);
                // A command that returns no result set leaves the DataSet without tables. In that
                // case null is returned rather than an empty table.
                if (ds != null && ds.Tables.Count > 0)
                    return ds.Tables[0];
                return null;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public static DataView ExecuteDataView(SqlConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            SqlDataAdapter da = new SqlDataAdapter();
            try
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                da.Fill(ds);
                // Returns the default view over the first table. The no-table case returns null,
                // the same as in ExecuteDataTable.
                if (ds != null && ds.Tables.Count > 0)
                    return ds.Tables[0].DefaultView;
                return null;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public static void CacheParameters(string cacheKey, params SqlParameter[] commandParameters)
        {
            // Stores the array itself under the key and replaces any earlier entry with the same
            // key.
            parmCache[cacheKey] = commandParameters;
        }

        public static SqlParameter[] GetCachedParameters(string cacheKey)
        {
            // An unknown key reads as null from the Hashtable, and that null is passed straight
            // back to the caller.
            SqlParameter[] cachedParms = (SqlParameter[])parmCache[cacheKey];
            if (cachedParms == null)
                return null;
            SqlParameter[] clonedParms = new SqlParameter[cachedParms.Length];
            for (int i = 0, j = cachedParms.Length; i < j; i++)
                clonedParms[i] = (SqlParameter)((ICloneable)cachedParms[i]).Clone();
            return clonedParms;
        }

        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            // Only a connection that is not open is opened. A caller can pass an open connection
            // and keep using it, because PrepareCommand does not close it.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = cmdType;
            // A params argument passed as null adds nothing. Calling with no parameters gives an
            // empty array, which also adds nothing.
            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }
    }

}
