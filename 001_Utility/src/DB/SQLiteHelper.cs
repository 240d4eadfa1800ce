/*
 * Wraps System.Data.SQLite calls in static helpers that take a connection or transaction the
 * caller already created. Each helper prepares its command through one shared routine, then
 * returns a row count, a scalar, a reader, or DataSet-based results. The connection string is read
 * once from the "SqLite" configuration entry, decoded according to the "Encrypt" app setting, and
 * then kept in static fields for all later calls. A synchronized Hashtable lets callers store
 * parameter arrays under a key and get back clones, so a cached set can be reused without sharing
 * SQLiteParameter instances. The helpers open the connection if needed; the reader, DataSet,
 * DataTable and DataView helpers close it when they fail, while the non-query and scalar helpers
 * leave it open.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration;
using Utility.Encryption;
using static Utility.ErrorHandler;
using System.Data.SQLite;

namespace Utility.DB
{
    public class SQLiteHelper
    {
        #region//加密字符串
        /// <summary>
        /// Shared across threads through Hashtable.Synchronized; maps a cache key to the array
        /// given to CacheParameters, and storing under an existing key replaces the earlier array.
        /// </summary>
        private static Hashtable parmCache = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Used both as the last part of dbpwd and as the key passed to Vector_Decrypt when the
        /// connection string uses the "Vector" option.
        /// </summary>
        private readonly static string key = "YOUR_VECTOR_KEY";
        /// <summary>
        /// Concatenates the "author" and "signature" app settings with the key; it is read from
        /// configuration on each access, and a missing setting adds nothing because concatenating
        /// null yields no text.
        /// </summary>
        public static string dbpwd
        {
            get { return ConfigurationManager.AppSettings["author"] + ConfigurationManager.AppSettings["signature"] + SQLiteHelper.key; }
        }
        /// <summary>
        /// True only when the "udbpwd" setting is exactly "1"; if the setting is absent, Equals is
        /// called on null and throws a NullReferenceException.
        /// </summary>
        public static bool usePwd
        {
            get { return ConfigurationManager.AppSettings["udbpwd"].Equals("1"); }
        }
        /// <summary>
        /// Decoded connection string, filled on the first read of ConnectionString and returned
        /// unchanged afterwards.
        /// </summary>
        private static string _connStr = string.Empty;
        /// <summary>
        /// Never reset once set, so a changed configuration is not picked up while the static class
        /// stays loaded.
        /// </summary>
        private static bool init = false;
        public static string ConnectionString
        {
            get
            {
                if (init == true)
                {
                    return SQLiteHelper._connStr;
                }
                // If there is no "SqLite" entry, the indexer returns null and reading its
                // ConnectionString throws.
                string cs = ConfigurationManager.ConnectionStrings["SqLite"].ConnectionString;
                // "Base64" decodes through Base64_Decrypt with the machine store flag, "Vector"
                // through Vector_Decrypt with the class key, and any other value, including a
                // missing setting, falls to default and uses the string as stored.
                switch (ConfigurationManager.AppSettings["Encrypt"])
                {
                    case "Base64":
                        _connStr = Utility.Encryption.Encryption.Base64_Decrypt(cs, true);
                        break;
                    case "Vector":
                        _connStr = Utility.Encryption.Encryption.Vector_Decrypt(cs, key);
                        break;
                    default:
                        _connStr = cs;
                        break;
                }
                // The flag is set only after decoding returns, so a decode that throws is
                // attempted again on the next access.
                init = true;
                return SQLiteHelper._connStr;
            }
        }
        #endregion
        #region[ExecuteNonQuery]
        /// <summary>
        /// Runs without a transaction and returns the affected-row count reported by SQLite; the
        /// connection is opened if needed and left open afterwards.
        /// </summary>
        public static int ExecuteNonQuery(SQLiteConnection connection, CommandType cmdType, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            SQLiteHelper.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            // Clearing the collection means this command no longer holds the caller's parameter
            // objects once the method returns.
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// Binds the command to the transaction and runs it on the transaction's own connection, so
        /// the statement commits or rolls back with that transaction.
        /// </summary>
        public static int ExecuteNonQuery(SQLiteTransaction trans, CommandType cmdType, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            SQLiteHelper.PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }
        #endregion

        #region[ExecuteScalar]
        /// <summary>
        /// Returns the first column of the first row as SQLiteCommand.ExecuteScalar reports it; the
        /// connection stays open.
        /// </summary>
        public static object ExecuteScalar(SQLiteConnection connection, CommandType cmdType, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();

            SQLiteHelper.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }
        #endregion

        #region[ExecuteReader]
        /// <summary>
        /// The reader is created with CommandBehavior.CloseConnection, so closing it also closes
        /// the connection; the caller must close or dispose it.
        /// </summary>
        public static SQLiteDataReader ExecuteReader(SQLiteConnection connection, CommandType cmdType, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            try
            {
                SQLiteHelper.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                SQLiteDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return rdr;
            }
            catch
            {
                // No reader exists to close the connection on failure, so it is closed here before
                // the exception is rethrown.
                connection.Close();
                throw;
            }
        }
        #endregion

        #region[ExecuteDataSet]
        /// <summary>
        /// PrepareCommand has already opened the connection, so the adapter's Fill finds it open
        /// and leaves it open on success.
        /// </summary>
        public static DataSet ExecuteDataSet(SQLiteConnection connection, CommandType cmdType, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            SQLiteDataAdapter sda = new SQLiteDataAdapter();
            try
            {
                SQLiteHelper.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                sda.SelectCommand = cmd;
                DataSet ds = new DataSet();
                sda.Fill(ds);
                return ds;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
        #endregion

        #region[ExecuteDataTable]
        /// <summary>
        /// Same fill as ExecuteDataSet, but only the first table is returned, or null when the
        /// command produced no result set.
        /// </summary>
        public static DataTable ExecuteDataTable(SQLiteConnection connection, CommandType cmdType, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            SQLiteDataAdapter sda = new SQLiteDataAdapter();
            try
            {
                SQLiteHelper.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                sda.SelectCommand = cmd;
                DataSet ds = new DataSet();
                sda.Fill(ds);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
        #endregion

        #region[ExecuteDataView]
        /// <summary>
        /// Returns the first table's DefaultView, which stays bound to that DataTable; null when no
        /// table was filled.
        /// </summary>
        public static DataView ExecuteDataView(SQLiteConnection connection, CommandType cmdType, string cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            SQLiteDataAdapter sda = new SQLiteDataAdapter();
            try
            {
                SQLiteHelper.PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                sda.SelectCommand = cmd;
                DataSet ds = new DataSet();
                sda.Fill(ds);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0].DefaultView;
                }
                return null;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
        #endregion

        #region[ParamsCache]
        /// <summary>
        /// Stores the array itself, not a copy, so later changes to those parameter objects are
        /// seen by GetCachedParameters.
        /// </summary>
        public static void CacheParameters(string cacheKey, params SQLiteParameter[] commandParameters)
        {
            SQLiteHelper.parmCache[cacheKey] = commandParameters;
        }
        /// <summary>
        /// Returns null for an unknown key; otherwise each parameter is cloned through ICloneable,
        /// so each caller gets new objects and the cached ones are never handed out.
        /// </summary>
        public static SQLiteParameter[] GetCachedParameters(string cacheKey)
        {
            SQLiteParameter[] cachedParms = (SQLiteParameter[])SQLiteHelper.parmCache[cacheKey];

            if (cachedParms == null)
                return null;
            SQLiteParameter[] clonedParms = new SQLiteParameter[cachedParms.Length];
            for (int i = 0, j = cachedParms.Length; i < j; i++)
                clonedParms[i] = (SQLiteParameter)((ICloneable)cachedParms[i]).Clone();
            return clonedParms;
        }
        #endregion

        #region [PrepareCommand]
        /// <summary>
        /// Opens the connection only when it is not already open, then binds connection, text, type
        /// and an optional transaction, and adds the parameters in array order; a null array adds
        /// none.
        /// </summary>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, SQLiteTransaction trans, CommandType cmdType, string cmdText, SQLiteParameter[] cmdParms)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = cmdType;
            if (cmdParms != null)
            {
                foreach (SQLiteParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }
        #endregion
    }
}
