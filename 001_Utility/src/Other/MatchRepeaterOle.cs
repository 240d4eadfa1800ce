/*
 * Turns ASP.NET markup text into static HTML by expanding <asp:Repeater> blocks with rows from
 * OleDb queries. GetMatchPage finds each repeater start tag and looks up its ID in the caller's
 * dictionary to get the SQL. GetRepeater cuts out the item template and the full block, and the
 * block is replaced by one copy of the template per row, with GetRepeaterComplete filling in the
 * <%# Eval("col") %> placeholders. GetSpecialPage repeats a marked section once per row of an
 * outer query. Inside it, nested repeaters are expanded with $id replaced by that row's key, and
 * the remaining placeholders are filled from the outer row. Failures are logged, and the page
 * comes back empty or unchanged.
 */
using System;
using System.Data;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;

namespace Utility.Other
{
    public  abstract class MatchRepeaterOle
    {
        /// <summary>
        /// A block ends at the first closing tag after its start tag, so an inner repeater's
        /// closing tag also ends the outer block.
        /// </summary>
        private const String FLAG_END_Repeater = "</asp:Repeater>";

        /// <summary>
        /// 根据参数匹配相应repeater替换为指定表的记录列表
        /// </summary>
        /// <param name="conn">数据连接</param>
        /// <param name="page">页面内容</param>
        /// <param name="dic">替换列表 如{"repeater1","select * from test"}</param>
        /// <returns>替换页面内容</returns>
        public static string GetMatchPage(OleDbConnection conn, string page, Dictionary<string, string> dic)
        {
            DataTable dt = null;
            String rptext = "", rp = "";
            string rpsource;
            MatchCollection rplist;
            try
            {
                // The (.*)> part is greedy and the dot skips newlines, so the start-tag match runs
                // to the last > on its line. The start tag must therefore end its line for
                // GetRepeater to cut the block correctly.
                rplist = Regex.Matches(page, "<asp:Repeater ID=\"(\\w*)\"(.*)>", RegexOptions.IgnoreCase);//匹配所有repeater
                foreach (Match m in rplist)//遍历匹配的repeater
                {
                    rp = GetRepeater(page, m.Groups[0].Value, out rptext);//匹配的完整repeater内容和开始标签repeater
                    // Every repeater ID in the page needs a dictionary entry. A missing key
                    // throws, is logged with the current block, and makes the whole call return an
                    // empty string.
                    dt = OleHelper.ExecuteDataTable(conn, CommandType.Text, dic[m.Groups[1].Value]);
                    rpsource = GetRepeaterComplete(rp, dt);//获取替换后的内容
                    // The match list comes from the original text, but each block is located by
                    // IndexOf in the page as already updated by earlier iterations.
                    page = page.Replace(rptext, rpsource);
                }
                // The pattern is greedy within a line, so it removes everything from the first <%@
                // to the last %> on that line.
                page = Regex.Replace(page, "<%@.*%>", "");//在编辑器的特色功能替换ascx对应内容后删除用户控件属性标签"<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="ctlMain.ascx.cs" Inherits="WebMarkting.Controls.AD.ctlMain" %>"
                page = page.Replace(" runat=\"server\"", "").Trim();//在编辑器的特色功能替换ascx对应内容后删除标签属性字符串
                page = Regex.Replace(page, "<%Response.WriteFile\\(\"(.*)\"\\); %>", "<!--#include file=\"$1\"-->", RegexOptions.IgnoreCase);//在编辑器的特色功能替换ascx对应内容后将写文件代码替换成include代码
                page = Regex.Replace(page, "<% Response.WriteFile\\(\"(.*)\"\\); %>", "<!--#include file=\"$1\"-->", RegexOptions.IgnoreCase);//在编辑器的特色功能替换ascx对应内容后将写文件代码替换成include代码
                return page;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex, rp, rptext);
                return "";
            }
        }

        /// <summary>
        /// 编辑器所有自定义功能查询语句替换页面指定内容
        /// </summary>
        /// <param name="conn">数据连接</param>
        /// <param name="page">页面内容</param>
        /// <param name="psql">产生循环次数上下文的导航级的查询语句</param>
        /// <param name="dic1">除产生循环次数外的所有内的查询语句列表</param>
        /// <param name="startStr">替换开始标签</param>
        /// <param name="endStr">替换结束标签</param>
        /// <returns>替换页面内容</returns>
        /// <remarks>
        /// <code>
        ///程序片段GetSpecialPage(conn,page, "select * from (select a.* from Web_Category as a join Web_EightCategory as b on a.id=b.categoryid) as tc where tc.isnav=true", new Dictionary&lt;string,string&gt;()
        ///{
        ///    {"carousel-row","select * from Web_Category where isshow = true and isnav = false and parentid = $id"},
        ///    {"siderbarRptA","select * from Web_Category where isshow = true and isnav = false and parentid = $id"},}, "<!--产品搜索 开始-->", "<!--产品搜索 结束-->");
        ///</code>
        /// </remarks>
        public static string GetSpecialPage(OleDbConnection conn, string page, string psql, Dictionary<string, string> dic1,string startStr,string endStr)
        {
            StringBuilder sb = new StringBuilder();
            DataTable dtTop = null, dtTotal = null;
            // The outer query runs before the try block, so its failures reach the caller instead
            // of being logged.
            dtTop = OleHelper.ExecuteDataTable(conn, CommandType.Text, psql);
            try
            {
                // pagetotal is the trimmed section between the markers. rptotal is the section
                // including both markers; the final Replace swaps it out, so the markers
                // themselves are removed from the result.
                string pagetotal = GetSpceialPage(page, startStr, endStr, out string rptotal);
                foreach (DataRow dr in dtTop.Rows)
                {
                    MatchCollection dictotal = Regex.Matches(pagetotal, "<asp:Repeater ID=\"(\\w*)\"(.*)>", RegexOptions.IgnoreCase);//匹配所有repeater
                    // Each outer row starts from a fresh copy of the section, so values from one
                    // row never carry into the next.
                    string templetotal = pagetotal;
                    foreach (Match matchotal in dictotal)//遍历匹配的repeater
                    {
                        string rpotal = GetRepeater(templetotal, matchotal.Groups[0].Value, out string rptextotal);//匹配的完整repeater内容和开始标签repeater
                        // $id in the nested query becomes this row's categoryid, so categoryid 7
                        // turns parentid = $id into parentid = 7. The outer row must therefore
                        // have a categoryid column.
                        dtTotal = OleHelper.ExecuteDataTable(conn, CommandType.Text, dic1[matchotal.Groups[1].Value].Replace("$id", dr["categoryid"].ToString()));
                        string rpsource = GetSpceialRepeaterComplete(rpotal, dtTotal);//获取替换后的内容
                        templetotal = templetotal.Replace(rptextotal, rpsource);
                    }
                    // The nested placeholders are already filled, so those left here take values
                    // from the outer row. A column missing from that row throws, and the original
                    // page is returned.
                    MatchCollection dicdr = Regex.Matches(templetotal, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);//匹配二维表数据
                    foreach (Match matchdr in dicdr)
                    {
                        templetotal = templetotal.Replace(matchdr.Groups[0].Value, dr[matchdr.Groups[1].Value].ToString());//替换值到二维表数据
                    }
                    templetotal = Regex.Replace(templetotal, "</?ItemTemplate>", "");//删除替换值的任何ItemTemplate标签
                    templetotal = Regex.Replace(templetotal, FLAG_END_Repeater, "");//删除替换值的repeater结束标签
                    // This pattern is also greedy within a line, so everything from
                    // <asp:HiddenField to the last /> on that line is removed.
                    templetotal = Regex.Replace(templetotal, "<asp:HiddenField.*/>", "").Trim();//删除替换值的repeater中特色功能模块生成的收集内容的隐藏标签
                    sb.Append(templetotal);
                }
                // With no outer rows, the section and its markers are replaced by nothing.
                return page.Replace(rptotal, sb.ToString());//返回结果
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                return page;
            }
        }

        /// <summary>
        /// 编辑器所有自定义功能查询语句替换页面指定内容
        /// </summary>
        /// <param name="conn">数据连接</param>
        /// <param name="page">页面内容</param>
        /// <param name="psql">产生循环次数上下文的导航级的查询语句</param>
        /// <param name="dic1">除产生循环次数外的所有内的查询语句列表</param>
        /// <param name="startStr">替换开始标签</param>
        /// <param name="endStr">替换结束标签</param>
        /// <param name="idName">循环次数产生的列表主键Id的字段名</param>
        /// <returns>替换页面内容</returns>
        public static string GetSpecialPage(OleDbConnection conn, string page, string psql, Dictionary<string, string> dic1, string startStr, string endStr, string idName)
        {
            StringBuilder sb = new StringBuilder();
            DataTable dtTop = null, dtTotal = null;
            dtTop = OleHelper.ExecuteDataTable(conn, CommandType.Text, psql);
            try
            {
                string pagetotal = GetSpceialPage(page, startStr, endStr, out string rptotal);
                foreach (DataRow dr in dtTop.Rows)
                {
                    MatchCollection dictotal = Regex.Matches(pagetotal, "<asp:Repeater ID=\"(\\w*)\"(.*)>", RegexOptions.IgnoreCase);//匹配所有repeater
                    string templetotal = pagetotal;
                    foreach (Match matchotal in dictotal)//遍历匹配的repeater
                    {
                        string rpotal = GetRepeater(templetotal, matchotal.Groups[0].Value, out string rptextotal);//匹配的完整repeater内容和开始标签repeater
                        // Same as the other overload, except that the outer key column is named by
                        // idName instead of being fixed to categoryid.
                        dtTotal = OleHelper.ExecuteDataTable(conn, CommandType.Text, dic1[matchotal.Groups[1].Value].Replace("$id", dr[idName].ToString()));
                        string rpsource = GetSpceialRepeaterComplete(rpotal, dtTotal);//获取替换后的内容
                        templetotal = templetotal.Replace(rptextotal, rpsource);
                    }
                    MatchCollection dicdr = Regex.Matches(templetotal, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);//匹配二维表数据
                    foreach (Match matchdr in dicdr)
                    {
                        templetotal = templetotal.Replace(matchdr.Groups[0].Value, dr[matchdr.Groups[1].Value].ToString());//替换值到二维表数据
                    }
                    templetotal = Regex.Replace(templetotal, "</?ItemTemplate>", "");//删除替换值的任何ItemTemplate标签
                    templetotal = Regex.Replace(templetotal, FLAG_END_Repeater, "");//删除替换值的repeater结束标签
                    templetotal = Regex.Replace(templetotal, "<asp:HiddenField.*/>", "").Trim();//删除替换值的repeater中特色功能模块生成的收集内容的隐藏标签
                    sb.Append(templetotal);
                }
                return page.Replace(rptotal, sb.ToString());//返回结果
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                return page;
            }
        }

        /// <summary>
        /// 获取开始标签和结束标签之间的字符串内容
        /// </summary>
        /// <param name="page">字符串</param>
        /// <param name="s">开始标签</param>
        /// <param name="e">结束标签</param>
        /// <param name="outRP">返回开始标签和结束标签之间的字符串加标签本身之和</param>
        /// <returns>开始标签和结束标签之间的字符串内容</returns>
        private static string GetSpceialPage(string page, string s, string e,out string outRP)
        {
            // A missing start marker gives -1, and IndexOf(e, -1) then throws
            // ArgumentOutOfRangeException, which GetSpecialPage catches before returning the page
            // unchanged.
            int start = page.IndexOf(s);
            int end = page.IndexOf(e, start);

            // Example: for page a[s] x [e]b with markers [s] and [e], this returns x and sets
            // outRP to [s] x [e].
            if (end > start)
            {
                string tmp = page.Substring(start + s.Length,  end - start - s.Length);
                outRP = page.Substring(start,end - start +e.Length);
                return tmp.Trim();
                
            }
            outRP = "";
            return "";
        }

        /// <summary>
        /// 获取repeater完整内容，根据传入的表内容循环(特色功能专用)
        /// </summary>
        /// <param name="rp">repeater部分页面源内容</param>
        /// <param name="dt">产生循环次数的导航级数据源</param>
        /// <returns>返回处理后的repeater内容</returns>
        private static string GetSpceialRepeaterComplete(string rp, DataTable dt)
        {
            string rpd = "";
            string complete;
            try
            {
                // An empty table yields an empty string, so the repeater disappears from the
                // output.
                foreach (DataRow dr in dt.Rows)
                {
                    complete = rp ;
                    // Placeholders are matched on the untouched template for each row.
                    // String.Replace fills every copy of a placeholder at once, so later matches
                    // of a repeated placeholder find nothing left to replace.
                    MatchCollection list = Regex.Matches(rp, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);//匹配二维表数据
                    foreach (Match m in list)
                    {
                        complete=complete.Replace(m.Groups[0].Value, dr[m.Groups[1].Value].ToString());//替换值到二维表数据
                    }
                    rpd += complete;
                }
                return rpd;
            }
            catch (Exception ex)
            {
                // Logs the partial output and the template. A placeholder naming a column that is
                // missing from the table ends up here.
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex, rpd, rp);
                return "";
            }
        }

        /// <summary>
        /// 获取除特别式样文件指定的开始字符串和结束字符串之间的内容
        /// </summary>
        /// <param name="page">所有字符串</param>
        /// <param name="start">开始字符串</param>
        /// <param name="OutRP">获取的开始和结束之间的字符串内容</param>
        /// <returns>开始字符串和结束字符串之间的内容</returns>
        private static string GetRepeater(string page, string start, out string OutRP)
        {
            //获取外部页面头导航区
            int intTopStart = page.IndexOf(start);
            // Searching from the start tag's position makes the block end at the first closing tag
            // after it. A missing start tag gives -1 at this point, and this IndexOf throws.
            int intTopEnd = page.IndexOf(FLAG_END_Repeater, intTopStart);

            if (intTopEnd > intTopStart)
            {
                // Example with the start tag on its own line, followed by <ItemTemplate><li><%#
                // Eval("Name") %></li></ItemTemplate> and then </asp:Repeater>. The method returns
                // <li><%# Eval("Name") %></li>, and OutRP holds the whole block from the start tag
                // to the closing tag.
                string descTop = page.Substring(intTopStart + start.Length, intTopEnd - intTopStart - start.Length);
                OutRP = page.Substring(intTopStart, intTopEnd + FLAG_END_Repeater.Length - intTopStart);
                return Regex.Replace(descTop, "</?ItemTemplate>", "").Trim();
            }
            OutRP = "";
            return "";
        }

        /// <summary>
        /// 获取repeater完整内容，根据传入的表内容循环 替换变量填充内容
        /// </summary>
        /// <param name="rp">repeater部分页面源内容</param>
        /// <param name="dt">产生循环次数的导航级数据源</param>
        /// <returns>返回处理后的repeater内容</returns>
        private static string GetRepeaterComplete(string rp, DataTable dt)
        {
            string rpd = "";
            string complete;
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    complete = rp ;
                    MatchCollection list = Regex.Matches(rp, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);//匹配二维表数据
                    foreach (Match m in list)
                    {
                        // Same filling as GetSpceialRepeaterComplete: one copy of the template per
                        // row, joined with no separator.
                        complete = complete.Replace(m.Groups[0].Value, dr[m.Groups[1].Value].ToString());//替换值到二维表数据
                    }
                    rpd += complete;
                }
                return rpd;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex,rpd,rp);
                return "";
            }
        }
    }
}
