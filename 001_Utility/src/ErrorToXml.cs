/*
 * Appends error records to a per-day XML file and can echo them to the console. The file name is
 * the configured ErrorLogFile prefix, then ErrLog, then the date as yyyyMMdd, then .xml. The
 * constructor creates the day's file with an empty nine-column schema when it is missing. Each
 * SaveExceptionToLog call first runs CheckLastModified to roll over to a new day's file. It then
 * reads the whole file, adds one row and rewrites the file, all under a lock shared by every
 * instance, and swallows any failure.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;

namespace Utility
{
    /// <summary>
    /// 将Error转换为XML文件
    /// </summary>
    public class ErrorToXml : ErrorBase
    {
        //  This string contains the file path of where the error log is to be saved.
        public static readonly string ErrorLogFile
            = ConfigurationManager.AppSettings["ErrorLogFile"];
        /// <summary>
        /// Boolean.Parse accepts only true or false, in any case. A missing or different setting
        /// makes it throw, and that surfaces as a TypeInitializationException the first time the
        /// class is used.
        /// </summary>
        public static readonly bool ErrToConsole
            = Boolean.Parse(ConfigurationManager.AppSettings["ErrorToConsole"]);
        /// <summary>
        /// Path of the current day's log. CheckLastModified replaces it when the day changes.
        /// </summary>
        protected String _errorlogfilepath;
        protected String _errorlogfilepathOriginal;
        /// <summary>
        /// Creation time of the current log file. When the constructor creates the file itself,
        /// this stays at DateTime.MinValue, so the first CheckLastModified call always rolls over,
        /// rebuilds the same path and finds the file already present.
        /// </summary>
        private DateTime LastCreated;
        //各实例写同一日志文件，读改写须逐个进行
        private static readonly object LogLock = new object();
        public ErrorToXml()
        {
            _errorlogfilepathOriginal = ErrorLogFile;
            string _name = System.DateTime.Now.ToString("yyyyMMdd");
            // ErrorLogFile is a plain prefix rather than a directory joined with Path.Combine. A
            // prefix of Logs\ gives Logs\ErrLog followed by the date and .xml, while Logs without
            // the separator gives a file named LogsErrLog… in the current directory.
            _errorlogfilepath = ErrorLogFile + "ErrLog" + _name + ".xml";
            //如果就日志文件不存在，创建新的，并返回
            if (!File.Exists(_errorlogfilepath))
            {
                CreateLogFile(_errorlogfilepath);
            }
            else
            {
                LastCreated = File.GetCreationTime(_errorlogfilepath);
            }
        }
        public void CheckLastModified()
        {
            //如果陈旧日志的启用日期小于当前启用日期，则创建新的日志文件
            DateTime dt = LastCreated.AddDays(1);
            // Rollover is by calendar day. If LastCreated is 23:50 on day N, then at 00:05 on day
            // N+1 today's date equals LastCreated plus one day, so the path switches to day N+1's
            // file.
            if (System.DateTime.Now.Date >= dt.Date)
            {
                string _name = System.DateTime.Now.ToString("yyyyMMdd");
                _errorlogfilepath = _errorlogfilepathOriginal + "ErrLog" + _name + ".xml";
                // LastCreated takes the current time rather than the file's creation time, so the
                // next rollover happens at the following midnight even when the file already
                // existed.
                LastCreated = System.DateTime.Now;
                if (!File.Exists(_errorlogfilepath))
                {
                    CreateLogFile(_errorlogfilepath);
                }
            }
        }    
  
        public void CreateLogFile(string errorlogfilepath)
        {
            try
            {
                // The nine columns are written with WriteSchema so that later ReadXml calls
                // restore their names, order and types. The save methods fill rows by index 0 to 8
                // in this order.
                DataSet ds = new DataSet();
                DataTable table = new DataTable();
                DataColumn c_errtype = new DataColumn("Error_Type", System.Type.GetType("System.String"));
                DataColumn c_errdatetime = new DataColumn("Error_DateTime", System.Type.GetType("System.DateTime"));
                DataColumn c_errdesc = new DataColumn("Error_Description", System.Type.GetType("System.String"));
                DataColumn c_errsrc = new DataColumn("Error_Source", System.Type.GetType("System.String"));
                DataColumn c_errst = new DataColumn("Error_Stack_Trace", System.Type.GetType("System.String"));
                DataColumn c_errmethod = new DataColumn("Error_Caused_By_Method", System.Type.GetType("System.String"));
                DataColumn c_helplink = new DataColumn("Help_Link", System.Type.GetType("System.String"));
                DataColumn c_ot1 = new DataColumn("Optional_Text_1", System.Type.GetType("System.String"));
                DataColumn c_ot2 = new DataColumn("Optional_Text_2", System.Type.GetType("System.String"));
                table.Columns.Add(c_errtype);
                table.Columns.Add(c_errdatetime);
                table.Columns.Add(c_errdesc);
                table.Columns.Add(c_errsrc);
                table.Columns.Add(c_errst);
                table.Columns.Add(c_errmethod);
                table.Columns.Add(c_helplink);
                table.Columns.Add(c_ot1);
                table.Columns.Add(c_ot2);
                ds.Tables.Add(table);
                ds.WriteXml(errorlogfilepath, XmlWriteMode.WriteSchema);
            }
            catch (Exception ex)
            {
                // A failure here is passed to the exception overload, which swallows its own
                // errors, so CreateLogFile never throws.
                this.SaveExceptionToLog(ex, "", "");
            }
        }


        /// <summary>
        /// The lock covers the whole try statement that follows, so the read, append and rewrite
        /// run as one step among callers in this AppDomain. Each call costs more as the day's file
        /// grows, because the file is read and written in full.
        /// </summary>
        public override void SaveExceptionToLog(string errorMsg)
        {
            //Save the date, time, and error message.
            lock (LogLock)
            try
            {
                // This runs inside the lock and before the read, so the path cannot switch between
                // reading and writing.
                CheckLastModified();
                DataSet ds = new DataSet();
                ds.ReadXml(_errorlogfilepath);
                DataRow row = ds.Tables[0].NewRow();
                row[0] = "Error Message";
                row[1] = System.DateTime.Now;
                row[2] = errorMsg;
                row[3] = "";
                row[4] = "";
                row[5] = "";
                row[6] = "";
                row[7] = "";
                row[8] = "";
                ds.Tables[0].Rows.Add(row);
                ds.AcceptChanges();
                ds.WriteXml(_errorlogfilepath, XmlWriteMode.WriteSchema);
                if (ErrToConsole)
                {
                    Console.WriteLine(errorMsg);
                }
                if (ErrToConsole)
                {
                    Console.WriteLine("\n************************************************************************");
                    Console.WriteLine(System.DateTime.Now);
                    Console.WriteLine(errorMsg);
                    Console.WriteLine("************************************************************************\n");
                }
            }
            catch { }
        }
        public override void SaveExceptionToLog(Exception ex)
        {
            SaveExceptionToLog(ex, "", "");
        }
        public override void SaveExceptionToLog(Exception ex, string optitem1, string optitem2)
        {
            //Save the date, time, method where error occurred, and error message.
            //(Optional String for any item that was needed to create the error.)
            lock (LogLock)
            try
            {
                CheckLastModified();
                DataSet ds = new DataSet();
                ds.ReadXml(_errorlogfilepath);
                DataRow row = ds.Tables[0].NewRow();
                row[0] = ex.GetType().ToString();
                row[1] = System.DateTime.Now;
                row[2] = ex.Message;
                row[3] = ex.Source;
                row[4] = ex.StackTrace;
                row[5] = ex.TargetSite;
                row[6] = ex.HelpLink;
                row[7] = optitem1;
                row[8] = optitem2;
                ds.Tables[0].Rows.Add(row);
                ds.AcceptChanges();
                ds.WriteXml(_errorlogfilepath, XmlWriteMode.WriteSchema);
                // The echo reads ex.TargetSite and ex.StackTrace, which are null for an exception
                // object that was never thrown. By then the row is already written, and the empty
                // catch ends the call.
                if(ErrToConsole){
                    Console.WriteLine("\n/************************************************************************");
                    Console.WriteLine(System.DateTime.Now);
                    Console.WriteLine(ex.Message.Trim());
                    Console.WriteLine(ex.TargetSite.ReflectedType.FullName + "." + ex.TargetSite.Name);
                    Console.WriteLine(ex.StackTrace.Trim());
                    Console.WriteLine("************************************************************************/\n");
                }
            }
            catch { }
        }
    }
}
