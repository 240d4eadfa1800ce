/*
 * Logs errors as text blocks appended to one file per day under the folder
 * ErrorToXml.ErrorLogFile, and prints them to the console when ErrorToXml.ErrToConsole is set. All
 * three public overloads end in WriteLog. The exception forms pass its type, message, source,
 * stack trace, target site and help link. A message alone is logged with a fixed type.
 */
using System;
using System.IO;
using System.Text;

namespace Utility
{
    /// <summary>
    /// 将Error写入文本文件，每天一个文件
    /// </summary>
    public class ErrorToTxt : ErrorBase
    {
        //各请求共用一个实例，同时追加须逐个进行
        private static readonly object LogLock = new object();

        protected String LogFilePath
        {
            // Recomputed on every write, so entries after midnight go to the next day's file. The
            // folder is joined with no separator, so ErrorLogFile must end in one.
            get { return ErrorToXml.ErrorLogFile + "ErrLog" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt"; }
        }

        public override void SaveExceptionToLog(string errorMsg)
        {
            // A plain message is logged under the type "Error Message" with every exception field
            // empty.
            WriteLog("Error Message", errorMsg, "", "", "", "", "", "");
        }
        public override void SaveExceptionToLog(Exception ex)
        {
            SaveExceptionToLog(ex, "", "");
        }
        public override void SaveExceptionToLog(Exception ex, string optitem1, string optitem2)
        {
            // Convert.ToString turns a null TargetSite into an empty string; the other fields are
            // concatenated, where null also shows as empty.
            WriteLog(ex.GetType().ToString(), ex.Message, ex.Source, ex.StackTrace, Convert.ToString(ex.TargetSite), ex.HelpLink, optitem1, optitem2);
        }

        private void WriteLog(string type, string desc, string src, string stack, string method, string helpLink, string optitem1, string optitem2)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("/************************************************************************");
                sb.AppendLine("Error_Type: " + type);
                sb.AppendLine("Error_DateTime: " + System.DateTime.Now);
                sb.AppendLine("Error_Description: " + desc);
                sb.AppendLine("Error_Source: " + src);
                sb.AppendLine("Error_Stack_Trace: " + stack);
                sb.AppendLine("Error_Caused_By_Method: " + method);
                sb.AppendLine("Help_Link: " + helpLink);
                sb.AppendLine("Optional_Text_1: " + optitem1);
                sb.AppendLine("Optional_Text_2: " + optitem2);
                sb.AppendLine("************************************************************************/");
                // The lock is static, so appends from every instance and thread run one at a time;
                // the entry is built before taking it to keep it short.
                lock (LogLock)
                {
                    File.AppendAllText(LogFilePath, sb.ToString(), Encoding.UTF8);
                }
                if (ErrorToXml.ErrToConsole)
                {
                    Console.WriteLine(sb.ToString());
                }
            }
            catch { }
        }
    }
}
