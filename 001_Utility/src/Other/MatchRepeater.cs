/*
 * Turns ASP.NET page markup into static HTML by expanding asp:Repeater blocks with rows read from
 * SQL Server. Each block is found by a regex on its opening tag and cut out by GetRepeater up to
 * the next closing tag. The block is then filled by repeating its inner template once per row,
 * with every <%# Eval("col") %> replaced by that row's column text. GetMatchPage does this for
 * every repeater in a page and then removes server-only markup. GetSpecialPage repeats a marked
 * section once per parent row, filling the nested repeaters with queries that use the parent row's
 * id.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Data.SqlClient;
using Utility.DB;
using static Utility.ErrorHandler;

namespace Utility.Other
{
    public abstract class MatchRepeater
    {
        /// <summary>
        /// GetRepeater ends each block at the first occurrence of this closing tag after its
        /// opening tag.
        /// </summary>
        private const string FLAG_END_Repeater = "</asp:Repeater>";
        /// <summary>
        /// 提取页面repeater的文本
        /// </summary>
        /// <param name="page">完整的HTML</param>
        /// <param name="dic">KEY=repeater的ID   VALUE=绑定数据所用的SQL语句 </param>
        public static string GetMatchPage(SqlConnection conn,string page, Dictionary<string, string> dic)
        {
            DataTable dt = null;
            string RP = "";
            string rpRoot="";
            try
            {
                //匹配所有的repeater
                MatchCollection mc = Regex.Matches(page, "<asp:Repeater ID=\"(\\w*)\"(.*)>", RegexOptions.IgnoreCase);
                // Group 1 is the repeater ID and the key into dic for its SQL; a missing key
                // throws KeyNotFoundException, and the whole page then comes back as an empty
                // string. Because . does not cross line breaks, the opening tag must sit on one
                // line, and the match runs greedily to the last > on that line.
                foreach (Match m in mc)
                {
                    // Matches come from the original page, but each block is looked up again in
                    // the page as already rewritten; rpRoot receives the template and RP the exact
                    // block text to replace.
                    rpRoot = GetRepeater(page, m.Groups[0].Value, out RP);
                    dt = SqlHelper.ExecuteDataTable(conn, CommandType.Text, dic[m.Groups[1].Value]);
                    //拼接数据      
                    string newRp = GetRepeaterComplete(rpRoot, dt);
                    // String.Replace swaps every copy of identical block text at once.
                    page = page.Replace(RP, newRp);
                }
                // After expansion, page directives and runat attributes are removed.
                // Response.WriteFile calls become include comments with the same file path, and
                // the two patterns differ only by the space after <%.
                page = Regex.Replace(page, "<%@.*%>", "");
                page = page.Replace(" runat=\"server\"", "").Trim();
                page = Regex.Replace(page, "<%Response.WriteFile\\(\"(.*)\"\\); %>", "<!--#include file=\"$1\"-->", RegexOptions.IgnoreCase);
                page = Regex.Replace(page, "<% Response.WriteFile\\(\"(.*)\"\\); %>", "<!--#include file=\"$1\"-->", RegexOptions.IgnoreCase);
                return page;
            }
            catch (Exception ex)
            {
                // rpRoot and RP still hold the block being processed when the error occurred, so
                // the log shows which repeater failed.
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex, rpRoot, RP);
                return "";
            }
        }
        /// <summary>
        /// 基于主标签的页面生成
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="page">模板页</param>
        /// <param name="psql">主标签的查询语句</param>
        /// <param name="dic1">子标签repeater</param>
        /// <param name="startStr">开始字符</param>
        /// <param name="endStr">结束字符</param>
        /// <returns></returns>
        public static string GetSpecialPage(SqlConnection conn, string page, string psql, Dictionary<string, string> dic1, string startStr, string endStr)
        {
            StringBuilder html = new StringBuilder();
            DataTable dt =null;
            DataTable dt2 = null;
            string parent, outspecial, sonRP;
            
            // This query runs before the try, so its errors reach the caller instead of being
            // logged.
            dt = SqlHelper.ExecuteDataTable(conn, CommandType.Text, psql);

            try
            {
                //主Repeater
                parent = GetSpceialPage(page, startStr, endStr, out outspecial);
                // parent is the trimmed inner text of the marked section and outspecial the full
                // section including its markers; each parent row renders its own fresh copy of
                // parent.
                foreach (DataRow row in dt.Rows)
                {
                    //子Repeater
                    MatchCollection mc1 = Regex.Matches(parent, "<asp:Repeater ID=\"(\\w*)\"(.*)>", RegexOptions.IgnoreCase);
                    string sonspe = parent ;
                    foreach (Match m1 in mc1)
                    {
                        string pstr = GetRepeater(sonspe, m1.Groups[0].Value, out sonRP);
                        // Each child repeater's SQL comes from dic1 by repeater ID with every $id
                        // replaced by the row's categoryid, so ...cid=$id with categoryid 7
                        // becomes ...cid=7.
                        dt2 = SqlHelper.ExecuteDataTable(conn, CommandType.Text, dic1[m1.Groups[1].Value].Replace("$id", row["categoryid"].ToString()));
                        string newRp = GetSpceialRepeaterComplete(pstr, dt2);
                        // Child repeaters are expanded before the parent placeholders below, so
                        // Eval fields inside a child template take child row values, and only the
                        // rest are filled from the parent row.
                        sonspe = sonspe.Replace(sonRP, newRp);
                    }
                    //替换主repeater中非repeater项
                    MatchCollection mc = Regex.Matches(sonspe, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);
                    foreach (Match m in mc)
                    {
                        // A placeholder naming a column missing from the parent query throws and
                        // sends the whole call into the catch.
                        sonspe = sonspe.Replace(m.Groups[0].Value, row[m.Groups[1].Value].ToString());

                    }
                    //去除其他不需要的标签
                    sonspe =Regex.Replace(sonspe, "</?ItemTemplate>", "");
                    // Leftover closing Repeater tags, together with the ItemTemplate and
                    // HiddenField tags removed around it, would otherwise remain as literal markup
                    // in the static output.
                    sonspe = Regex.Replace(sonspe, FLAG_END_Repeater, "");
                    //删除空控件
                    sonspe = Regex.Replace(sonspe, "<asp:HiddenField.*/>", "").Trim();
                    html.Append(sonspe);
                }
                // The whole marked section, markers included, is replaced by the rows joined
                // together; with no parent rows the section becomes empty.
                return page.Replace(outspecial, html.ToString() );
          

            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                // On error the template page is returned unchanged.
                return page;
            }
            
        }
        /// <summary>
        /// Identical to the overload above, except that $id is filled from the column named idName
        /// instead of categoryid.
        /// </summary>
        public static string GetSpecialPage(SqlConnection conn, string page, string psql, Dictionary<string, string> dic1, string startStr, string endStr,string idName)
        {
            StringBuilder html = new StringBuilder();
            DataTable dt = null;
            DataTable dt2 = null;
            string parent, outspecial, sonRP;

            dt = SqlHelper.ExecuteDataTable(conn, CommandType.Text, psql);

            try
            {
                //主Repeater
                parent = GetSpceialPage(page, startStr, endStr, out outspecial);
                foreach (DataRow row in dt.Rows)
                {
                    //子Repeater
                    MatchCollection mc1 = Regex.Matches(parent, "<asp:Repeater ID=\"(\\w*)\"(.*)>", RegexOptions.IgnoreCase);
                    string sonspe = parent;
                    foreach (Match m1 in mc1)
                    {
                        string pstr = GetRepeater(sonspe, m1.Groups[0].Value, out sonRP);
                        dt2 = SqlHelper.ExecuteDataTable(conn, CommandType.Text, dic1[m1.Groups[1].Value].Replace("$id", row[idName].ToString()));
                        string newRp = GetSpceialRepeaterComplete(pstr, dt2);
                        sonspe = sonspe.Replace(sonRP, newRp);
                    }
                    //替换主repeater中非repeater项
                    MatchCollection mc = Regex.Matches(sonspe, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);
                    foreach (Match m in mc)
                    {
                        sonspe = sonspe.Replace(m.Groups[0].Value, row[m.Groups[1].Value].ToString());

                    }
                    //去除其他不需要的标签
                    sonspe = Regex.Replace(sonspe, "</?ItemTemplate>", "");
                    sonspe = Regex.Replace(sonspe, FLAG_END_Repeater, "");
                    //删除空控件
                    sonspe = Regex.Replace(sonspe, "<asp:HiddenField.*/>", "").Trim();
                    html.Append(sonspe);
                }
                return page.Replace(outspecial, html.ToString());
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                return page;
            }

        }
        /// <summary>
        /// 从模板中提取定义的TAG
        /// </summary>
        /// <param name="page">模板</param>
        /// <param name="s">开始字符串</param>
        /// <param name="e">结束字符串</param>
        /// <returns></returns>
        private static string GetSpceialPage(string page,string s,string e,out string outRP)
        {
            // For example, page A[[x]]B with s [[ and e ]] gives start 1 and end 4, inner x and
            // outRP [[x]]; the end marker is searched from start, so one before the start marker
            // is ignored.
            int start = page.IndexOf(s);
            int end = page.IndexOf(e,start);
            // If the end marker is not found past the start, both the template and outRP are empty
            // strings.
            if (end>start)
            {
                string inner = page.Substring(start + s.Length, end - start - s.Length);
                //实际的RP
                outRP = page.Substring(start, end - start + e.Length);
                return inner.Trim();
            }
            else
            {
                outRP = "";
                return "";
            }

        }
        private static string GetSpceialRepeaterComplete(string rp, DataTable dt)
        {
            string html = "";
            string itemHtml;
            try
            {
                // Each row gets a fresh copy of the template with its placeholders filled, and
                // DBNull values become empty text. An empty table yields an empty string, and a
                // missing column is logged and also yields an empty string.
                foreach (DataRow row in dt.Rows)
                {
                    itemHtml = rp;
                    MatchCollection mc = Regex.Matches(rp, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);
                    foreach (Match m in mc)
                    {
                        itemHtml = itemHtml.Replace(m.Groups[0].Value, row[m.Groups[1].Value].ToString());

                    }
                    html += itemHtml;
                }
                return html;
            }
            catch(Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex, html, rp);
                return "";
            }
        } 
        private static string GetRepeater(string page, string start,out string OutRP)
        {
            // start is the exact opening-tag text, so the template begins right after it. For
            // <asp:Repeater ID="r">T</asp:Repeater>, the method returns T and OutRP is the whole
            // string.
            int StartPosition = page.IndexOf(start);
            int EndPosition = page.IndexOf(FLAG_END_Repeater, StartPosition);
            // If the closing tag is not found after the opening one, both results are empty
            // strings.
            if (EndPosition > StartPosition)
            {
                string sTemp = page.Substring(StartPosition + start.Length, EndPosition - StartPosition- start.Length);
                 //拼接出来的实际的Repeater
                OutRP = page.Substring(StartPosition, EndPosition +FLAG_END_Repeater.Length-StartPosition);

                //替换Item模板
                return Regex.Replace(sTemp, "</?ItemTemplate>", "").Trim();
            }
            else
            {
                OutRP = "";
                return "";
            }
           
        }
        //拼接出来的html文本
        private static string GetRepeaterComplete(string rp,DataTable dt)
        {
            string html="";
            string itemHtml;
            try
            {
                // Uses the same per-row expansion as GetSpceialRepeaterComplete, joining the
                // filled copies in row order.
                foreach (DataRow row in dt.Rows)
                {
                    itemHtml = rp;
                    // The pattern allows one optional space after # and before %>, so both
                    // <%#Eval("a")%> and <%# Eval("a") %> are replaced.
                    MatchCollection mc = Regex.Matches(rp, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);
                    foreach (Match m in mc)
                    {
                        itemHtml = itemHtml.Replace(m.Groups[0].Value, row[m.Groups[1].Value].ToString());

                    }
                    html += itemHtml;
                }
                return html;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex, html, rp);
                return "";
            }
        } 
    }
}
