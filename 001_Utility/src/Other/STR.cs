/*
 * Removes HTML tags by deleting each span from a '<' to the next '>', keeping the text between
 * them. Null yields an empty string.
 */
using System.Text.RegularExpressions;

namespace Utility.Other
{
    /// <summary>
    /// 字符串处理
    /// </summary>
    public abstract class STR
    {
        /// <summary>
        /// 去掉HTML标记
        /// </summary>
        public static string ClearHtml(string str)
        {
            if (str == null)
            {
                return string.Empty;
            }
            // "<b>admin</b> <script>alert(1)</script>" becomes "admin alert(1)"; a '<' with no
            // later '>' stays.
            return Regex.Replace(str, @"<[^>]*>", string.Empty);
        }
    }
}
