/*
 * Chooses once, in the static constructor, the error target named by the ErrorSaveType setting and
 * exposes it through ErrTarget. Separately, it redirects the current web response to the page
 * given by the msgshow setting, with the message in the query string.
 */
using System.Configuration;
using System.Web;
using Utility.Encryption;

namespace Utility
{
    /// <summary>
    /// 错误处理对象
    /// </summary>
    public abstract  class ErrorHandler
    {
        private static ErrorBase _errTarget;
        static ErrorHandler()
        {
            //根据不同类型实例化具体的错误处理对象
            _errTarget = GetErrorHandler();
        }

        /// <summary>
        /// 专门用于实例化错误处理对象的方法
        /// </summary>
        /// <returns></returns>
        public static ErrorBase GetErrorHandler()
        { 
            //根据config配置文件中的错误处理类型来实例化错误处理对象
            string strErrType = ConfigurationManager.AppSettings["ErrorSaveType"];
            // Only "XML" and "TXT" produce a target. Any other or missing value returns null, and
            // ErrTarget is then null.
            switch (strErrType)
            { 
                case "XML":
                    return new ErrorToXml();
                case "TXT":
                    return new ErrorToTxt();
            }
            return null;
        }

        /// <summary>
        /// 错误处理类型
        /// </summary>
        public static ErrorBase ErrTarget
        {
            get { return _errTarget; }
        }

        public static void WebErrShow(string msg)
        {
            // "key=" is appended directly, so the msgshow setting must already end where a query
            // parameter can follow. The message is URL-encoded.
            HttpContext.Current.Response.Redirect(ConfigurationManager.AppSettings["msgshow"] + "key=" + HttpUtility.UrlEncode(msg));
        }

        public static void WebErrShowMsg(string msg)
        {
            // In this variant the message goes through Base64_Encrypt instead of URL encoding.
            HttpContext.Current.Response.Redirect(ConfigurationManager.AppSettings["msgshow"] + "msg=" + Encryption.Encryption.Base64_Encrypt(msg));
        }
    }
}
