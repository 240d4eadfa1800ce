/*
 * Turns UBB markup into HTML. Line breaks are replaced first, then each rule in the table is
 * applied in order as a case-insensitive regex. The second Decode chooses by code type: raw HTML,
 * encoded plain text, or UBB.
 */
using System.Text.RegularExpressions;
using System.Net;

namespace Utility.UBB
{
    /// <summary>
    /// UBB码解析
    /// </summary>
    public abstract class Ubb
    {
        /// <summary>
        /// Each row is a pattern and its replacement. The lazy (.*?) pairs a tag with its nearest
        /// closing tag. The bare [url] pattern needs "]" right after "url", so it never takes the
        /// [url=...] form.
        /// </summary>
        private static readonly string[,] rules = new string[,] {
            { @"\[b\](.*?)\[/b\]", "<b>$1</b>" },
            { @"\[i\](.*?)\[/i\]", "<i>$1</i>" },
            { @"\[u\](.*?)\[/u\]", "<u>$1</u>" },
            { @"\[url\](.*?)\[/url\]", "<a href=\"$1\" target=\"_blank\">$1</a>" },
            { @"\[url=([^\]""]+)\](.*?)\[/url\]", "<a href=\"$1\" target=\"_blank\">$2</a>" },
            { @"\[img\](.*?)\[/img\]", "<img src=\"$1\" border=\"0\" />" },
            { @"\[color=([#\w]+)\](.*?)\[/color\]", "<font color=\"$1\">$2</font>" },
            { @"\[size=(\d+)\](.*?)\[/size\]", "<font size=\"$1\">$2</font>" },
            { @"\[quote\](.*?)\[/quote\]", "<blockquote>$1</blockquote>" }
        };

        /// <summary>
        /// 把UBB码转为HTML
        /// </summary>
        public static string Decode(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            // "\r\n" is replaced before "\n", so a Windows line break gives one <br /> rather than
            // two.
            str = str.Replace("\r\n", "<br />").Replace("\n", "<br />");
            for (int i = 0; i < rules.GetLength(0); i++)
            {
                str = Regex.Replace(str, rules[i, 0], rules[i, 1], RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            return str;
        }

        /// <summary>
        /// 按代码类型转为HTML：html 原样，text 编码，其它按UBB解析
        /// </summary>
        public static string Decode(string str, string codetype)
        {
            // Case-insensitive; a null code type goes to the default branch, as UBB.
            switch ((codetype ?? string.Empty).ToLower())
            {
                case "html":
                    return str;
                case "text":
                    // In text mode UBB tags stay literal: "<p>a & [b]b[/b]\n" becomes "&lt;p&gt;a
                    // &amp; [b]b[/b]<br />".
                    return WebUtility.HtmlEncode(str).Replace("\r\n", "<br />").Replace("\n", "<br />");
                default:
                    return Decode(str);
            }
        }
    }
}
