/*
 * Maps a raw user-agent string to readable operating system and browser labels through chains of
 * case-sensitive substring tests. The first match wins, so the order of the tests decides the
 * result. Both methods are static and return a default label when nothing matches.
 */
using System;

namespace Utility.Other
{
    /// <summary>
    /// 基于网站跟踪浏览器信息和客户机操作系统的实用工具包
    /// </summary>
    public abstract class UserAgent
    {
        /// <summary>  
        /// 获取客户机操作系统  
        /// </summary>  
        /// <returns></returns>  
        public static string GetOS(string userAgent)
        {
            // Starts as the unknown label; a null userAgent throws on the first Contains call.
            string OS = "未知";
            if (userAgent.Contains("NT 6.1"))
            {
                OS = "Windows 7/Server 2008 R2";
            }
            else if (userAgent.Contains("NT 6.0"))
            {
                OS = "Windows Vista/Server 2008";
            }
            else if (userAgent.Contains("NT 5.2"))
            {
                OS = "Windows Server 2003";
            }
            else if (userAgent.Contains("NT 5.1"))
            {
                OS = "Windows XP";
            }
            else if (userAgent.Contains("NT 5"))
            {
                // Reached only after NT 5.2 and NT 5.1 fail, since "NT 5" is also a substring of
                // those tokens; for example "Windows NT 5.0" lands here.
                OS = "Windows 2000";
            }
            else if (userAgent.Contains("windows 98"))
            {
                // Matching is case-sensitive, so only a lowercase "windows 98" token reaches this
                // branch.
                OS = "Windows 98";
            }
            else if (userAgent.Contains("Mac"))
            {
                OS = "Mac";
            }
            else if (userAgent.Contains("Unix"))
            {
                OS = "UNIX";
            }
            else if (userAgent.Contains("Linux"))
            {
                OS = "Linux";
            }
            else if (userAgent.Contains("SunOS"))
            {
                OS = "SunOS";
            }
            else if (userAgent.Contains("wap "))
            {
                OS = "手机 Wap";
            }
            // Applied after the chain whatever its result: "Windows NT 6.1; WOW64" yields "Windows
            // 7/Server 2008 R2 64bit", and an unmatched string gets the suffix on the unknown
            // label.
            if (userAgent.Contains("WOW64"))
            {
                OS += " 64bit";
            }
            return OS;
        }
        /// <summary>  
        /// 获取客户端浏览器类型  
        /// </summary>  
        /// <returns></returns>  
        public static string GetIE(string s)
        {
            // Default label when no test below matches; a null s throws on the first Contains.
            string browser = "其它";
            if (s.Contains("MSIE 6"))
            {
                browser = "IE 6";
            }
            else if (s.Contains("360SE"))
            {
                browser = "360SE";
            }
            else if (s.Contains("Firefox"))
            {
                browser = "Firefox";
            }
            else if (s.Contains("Chrome"))
            {
                // Chrome is tested before Safari because Chrome strings also contain "Safari";
                // with the order reversed they would be labelled Safari.
                browser = "Google Chrome";
            }
            else if (s.Contains("TT"))
            {
                browser = "TT";
            }
            else if (s.Contains("Sougou"))
            {
                browser = "Sougou";
            }
            else if (s.Contains("Maxthon"))
            {
                browser = "Maxthon";
            }
            else if (s.Contains("Safari"))
            {
                browser = "Safari";
            }
            else if (s.Contains("TheWorld"))
            {
                browser = "TheWorld";
            }
            else if (s.Contains("GreenBrowser"))
            {
                browser = "GreenBrowser";
            }
            else if (s.Contains("MyIE2"))
            {
                browser = "MyIE2";
            }
            else if (s.Contains("UCWEB"))
            {
                browser = "UCWEB";
            }
            else if (s.Contains("MSIE 7"))
            {
                // IE 7, 8 and 9 are tested only after every non-IE name above, so a string naming
                // both MSIE 7 and Maxthon is labelled Maxthon.
                browser = "IE 7";
            }
            else if (s.Contains("MSIE 8"))
            {
                browser = "IE 8";
            }
            else if (s.Contains("MSIE 9.0"))
            {
                browser = "IE 9.0";
            }
            else if (s.Contains("MSIE 5.5"))
            {
                browser = "IE 5.5";
            }
            else if (s.Contains("Netscape"))
            {
                browser = "Netscape";
            }
            else if (s.Contains("NetCaptor"))
            {
                browser = "NetCaptor";
            }
            else if (s.Contains("Opera"))
            {
                browser = "Opera";
            }
            else if (s.Contains("Mozilla"))
            {
                // Last fallback: a string containing Mozilla that matched nothing earlier is
                // labelled Mozilla.
                browser = "Mozilla";
            }
            return browser;
        }   
    }
}
