/*
 * Static helpers run OleDb commands on a connection or transaction the caller supplies, and return
 * an affected-row count, a scalar, a reader, a DataSet, a DataTable or a DataView. Each Execute
 * method goes through PrepareCommand, which opens the connection when needed and attaches the
 * command text, type, transaction and parameters. ConnectionString reads the Ole entry from
 * configuration on first use, decodes it according to the Encrypt app setting, and caches the
 * result in static fields. A synchronized Hashtable keeps parameter arrays under string keys and
 * hands out clones on retrieval.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Collections;
using System.Configuration;

namespace Utility
{
    /// <summary>
    /// OleHelper 的摘要说明
    /// </summary>
    public class OleHelper
    {
        // Hashtable to store cached parameters
        private static Hashtable parmCache = Hashtable.Synchronized(new Hashtable());

        //默认密钥
        private static readonly string key = "CHANGE_ME_KEY";

        // Database connection strings

        private static string _connStr = string.Empty;

        /// <summary>
        /// Set after the first successful read, so the configuration is decoded once per
        /// application domain and later edits are not picked up while these static fields live.
        /// </summary>
        private static bool init = false;

        public OleHelper()
        {
        }

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                if (init)
                {
                    return OleHelper._connStr;
                }
                else
                {
                    // The indexer returns null when no Ole entry exists, so reading
                    // ConnectionString then throws a NullReferenceException.
                    string connection = ConfigurationManager.ConnectionStrings["Ole"].ConnectionString;

                    //解密
                    switch (ConfigurationManager.AppSettings["Encrypt"])
                    {
                        //Base64加密
                        case "Base64":
                            OleHelper._connStr =Encryption.Encryption.Base64_Decrypt(connection, true);
                            break;
                        //矢量加密
                        case "Vector":
                            OleHelper._connStr =
                                Encryption.Encryption.Vector_Decrypt(connection, OleHelper.key);
                            break;
                        // Any other Encrypt value, including a missing setting, keeps the
                        // configured string as written.
                        default:
                            OleHelper._connStr = connection;
                            break;
                    }

                    // Set only after _connStr is assigned, so a failed decode leaves init false
                    // and the next read tries again.
                    init = true;

                    return OleHelper._connStr;
                }
            }
        }

        /// <summary>
        /// 增删改
        /// </summary>
        public static int ExecuteNonQuery(OleDbConnection connection, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            // PrepareCommand opens the connection if needed and leaves it open; closing it is up
            // to the caller.
            OleDbCommand cmd = new OleDbCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            // Clearing detaches the parameters from this command, because an OleDbParameter can
            // belong to only one collection at a time; without this the same objects could not be
            // added to another command.
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// 增删改
        /// </summary>
        public static int ExecuteNonQuery(OleDbTransaction trans, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            // Uses the transaction's own connection so that the command runs inside that
            // transaction.
            PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// 执行返回一个值的命令
        /// </summary>
        public static object ExecuteScalar(OleDbConnection connection, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// 返回一个OleDbDataReader
        /// </summary>
        public static OleDbDataReader ExecuteReader(OleDbConnection connection, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            // The returned reader owns the connection through CommandBehavior.CloseConnection, so
            // closing the reader closes the connection, and the caller must close it.
            OleDbCommand cmd = new OleDbCommand();

            try
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                OleDbDataReader result = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return result;
            }
            catch
            {
                // On failure the connection is closed before the rethrow, because no reader exists
                // that could close it later.
                connection.Close();
                throw;
            }
        }

        /// <summary>
        /// 返回一个DataSet
        /// </summary>
        public static DataSet ExecuteDataSet(OleDbConnection connection, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            // Fill runs on the connection PrepareCommand opened and leaves it open on success;
            // only a failure closes it here. The parameters stay attached to this command.
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataAdapter da = new OleDbDataAdapter();

            try
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        /// <summary>
        /// 返回一个table
        /// </summary>
        public static DataTable ExecuteDataTable(OleDbConnection connection, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataAdapter da = new OleDbDataAdapter();

            try
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                da.Fill(ds);

                // A command that returns no result set leaves the DataSet without tables, so null
                // is returned and callers must check for it.
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        /// <summary>
        /// 返回一个dataview
        /// </summary>
        public static DataView ExecuteDataView(OleDbConnection connection, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataAdapter da = new OleDbDataAdapter();

            try
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                da.Fill(ds);

                if (ds != null && ds.Tables.Count > 0)
                {
                    // Returns the DefaultView of the first table, so a bound control can sort or
                    // filter it without another query.
                    return ds.Tables[0].DefaultView;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
      
        /// <summary>
        /// Add parameter array to the cache
        /// </summary>
        /// <param name="cacheKey">Key to the parameter cache</param>
        /// <param name="commandParameters">an array of OleDbParameters to be cached</param>
        public static void CacheParameters(string cacheKey, params OleDbParameter[] commandParameters)
        {
            // Stores the array itself under cacheKey and replaces any earlier entry; changes made
            // later to those parameter objects show up in clones taken afterwards.
            parmCache[cacheKey] = commandParameters;
        }

        /// <summary>
        /// Retrieve cached parameters
        /// </summary>
        /// <param name="cacheKey">key used to lookup parameters</param>
        /// <returns>Cached OleDbParameter array</returns>
        public static OleDbParameter[] GetCachedParameters(string cacheKey)
        {
            // A missing key yields null from the Hashtable, and null is returned to the caller.
            OleDbParameter[] cachedParms = (OleDbParameter[])parmCache[cacheKey];

            if (cachedParms == null)
            {
                return null;
            }

            OleDbParameter[] clonedParms = new OleDbParameter[cachedParms.Length];

            for (int i = 0, j = cachedParms.Length; i < j; i++)
            {
                // Each parameter is cloned so callers can set values and add them to a command
                // without changing the cached set or tying it to that command's collection.
                clonedParms[i] = (OleDbParameter)((ICloneable)cachedParms[i]).Clone();
            }

            return clonedParms;
        }

        #region 参数

        /// <summary>
        /// Prepare a command for execution
        /// </summary>
        /// <param name="cmd">OleDbCommand object</param>
        /// <param name="conn">OleDbConnection object</param>
        /// <param name="trans">OleDbTransaction object</param>
        /// <param name="cmdType">Cmd type e.g. stored procedure or text</param>
        /// <param name="cmdText">Command text, e.g. Select * from Products</param>
        /// <param name="cmdParms">OleDbParameters to use in the command</param>
        private static void PrepareCommand(OleDbCommand cmd, OleDbConnection conn, OleDbTransaction trans, CommandType cmdType, string cmdText, OleDbParameter[] cmdParms)
        {
            // Opens the connection only when it is not already open, so a connection the caller
            // opened, or one an earlier helper call left open, is reused.
            if (conn.State != ConnectionState.Open)
                conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = cmdType;

            // A null array is allowed and adds no parameters, for example when a caller passes
            // null for params.
            if (cmdParms != null)
            {
                foreach (OleDbParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }
        #endregion
    }
}
