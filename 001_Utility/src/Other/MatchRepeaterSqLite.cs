/*
 * Turns ASP.NET-style template text into static HTML. Each Repeater block is filled from a SQL
 * query, and its inner template is repeated once per row with every Eval token replaced by that
 * row's column value. GetMatchPage looks up each block's SQL by repeater ID, fills all blocks,
 * then strips directives and runat attributes and turns WriteFile calls into include comments.
 * GetSpecialPage repeats a marked region once per row of an outer query, fills the nested
 * repeaters using SQL whose $id is replaced by a value from that row, and then fills the region's
 * own tokens. Failures are logged through ErrTarget, and the methods return an empty string or the
 * unchanged page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using Utility.DB;
using static Utility.ErrorHandler;

namespace Utility.Other
{
    /// <summary>
    /// 根据模板生成htm或shtm文件
    /// </summary>
    public abstract class MatchRepeaterSqLite
    {
        /// <summary>
        /// Closing tag that ends each repeater block; the first one after an opening tag ends that
        /// block, so repeaters cannot be nested within one block.
        /// </summary>
        const string FLAG_END_Repeater = "</asp:Repeater>";
        /// <summary>
        /// 根据模板生成htm或shtm文件
        /// </summary>
        /// <param name="page">模板html</param>
        /// <param name="dic">sql语句集合</param>
        /// <returns></returns>
        public static string GetMatchPage(System.Data.SQLite.SQLiteConnection conn, string page, Dictionary<string, string> dic)
        {
            DataTable dt = null;
            string rpText = "";
            string rp = "";
            try
            {
                // Group 1 captures the repeater ID; the greedy .* runs to the last > on that line,
                // and group 0, the matched opening text, is later used to locate the block.
                MatchCollection matchrp = Regex.Matches(page, "<asp:Repeater ID=\"(\\w*)\"(.*)>", RegexOptions.IgnoreCase);
                foreach (Match m in matchrp)
                {
                    rp = GetRepeater(page, m.Groups[0].Value, out rpText);
                    // The SQL is looked up by repeater ID; a missing key throws
                    // KeyNotFoundException, which the catch logs before returning an empty page.
                    dt = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, dic[m.Groups[1].Value]);
                    string newRp = GetRepeaterComplete(rp, dt);
                    // Replace swaps every identical copy of the block, so two repeaters with the
                    // same markup both get the first match's data.
                    page = page.Replace(rpText, newRp);
                }
                // Once the repeaters are filled, page directives are stripped and runat attributes
                // removed, which leaves plain HTML.
                page = Regex.Replace(page, "<%@.*%>", "");
                page = page.Replace(" runat=\"server\"", "").Trim();
                // Turns WriteFile calls into server-side include comments:
                // <%Response.WriteFile("top.htm"); %> becomes <!--#include file="top.htm"-->; the
                // next line handles the form with a space after <%.
                page = Regex.Replace(page, "<%Response.WriteFile\\(\"(.*)\"\\); %>", "<!--#include file=\"$1\"-->", RegexOptions.IgnoreCase);
                page = Regex.Replace(page, "<% Response.WriteFile\\(\"(.*)\"\\); %>", "<!--#include file=\"$1\"-->", RegexOptions.IgnoreCase);
                return page;
            }
            catch (System.Exception e)
            {
                ErrTarget.SaveExceptionToLog(e, rp, rpText);
                return "";
            }
        }

        /// <summary>
        /// 根据模板生成htm或shtm文件
        /// </summary>
        /// <param name="page">模板html</param>
        /// <param name="psql">总循环获取总的值的sql 语句，如：select '商品资讯' as ctitle, id,等</param>
        /// <param name="dic1">指定循环内的所有循环的sql语句</param>
        /// <param name="startStr">开始匹配的</param>
        /// <param name="endStr">结束匹配串</param>
        /// <returns></returns>
        public static string GetSpecialPage(System.Data.SQLite.SQLiteConnection conn, string page, string psql, Dictionary<string, string> dic1, string startStr, string endStr)
        {
            // Collects one filled copy of the region per outer row; at the end this output
            // replaces the whole marked span, markers included.
            StringBuilder html = new StringBuilder(); //存储总连接
            DataTable dt = null;
            DataTable dt_tmp = null;
            // Runs before the try, so a failing outer query is not logged here and reaches the
            // caller.
            dt = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, psql);
            try
            {
                // When either marker is missing, the extraction or the final Replace throws, and
                // the catch returns the page unchanged.
                string rpList = GetSpceialPage(page, startStr, endStr, out string outRP);
                foreach (DataRow dr in dt.Rows)
                {
                    // Matching runs on the unfilled region for every row, so each row starts from
                    // the same markup; md is the per-row copy.
                    MatchCollection matchrp = Regex.Matches(rpList, "<asp:Repeater ID=\"(\\w*)\"(.*)>", RegexOptions.IgnoreCase);
                    string md = rpList;
                    foreach (Match m in matchrp)
                    {
                        string rp = GetRepeater(md, m.Groups[0].Value, out string OutRP);
                        // $id is replaced as plain text: with categoryid 7, a query ending in
                        // where cid=$id runs as where cid=7.
                        dt_tmp = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, dic1[m.Groups[1].Value].Replace("$id", dr["categoryid"].ToString()));
                        string newRp = GetSpceialRepeaterComplete(rp, dt_tmp);
                        md = md.Replace(OutRP, newRp);
                    }
                    // Eval tokens left after the inner repeaters are filled belong to the region
                    // itself and take their values from the outer row; a token naming a column
                    // that psql does not return throws and sends control to the catch.
                    MatchCollection matchid = Regex.Matches(md, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);
                    foreach (Match m in matchid)
                    {
                        md = md.Replace(m.Groups[0].Value, dr[m.Groups[1].Value].ToString());
                    }
                    // Removes leftover template tags, closing repeater tags and HiddenField
                    // controls so that only HTML remains.
                    md = Regex.Replace(md, "</?ItemTemplate>", "");
                    md = Regex.Replace(md, FLAG_END_Repeater, "");
                    md = Regex.Replace(md, "<asp:HiddenField.*/>", "").Trim();

                    html.Append(md);
                }
                return page.Replace(outRP, html.ToString());
            }
            catch (System.Exception e)
            {
                ErrTarget.SaveExceptionToLog(e);
                return page;
            }
        }

        /// <summary>
        /// Same as the overload above, except that the value substituted for $id comes from the
        /// column named idName instead of categoryid.
        /// </summary>
        public static string GetSpecialPage(System.Data.SQLite.SQLiteConnection conn, string page, string psql, Dictionary<string, string> dic1, string startStr, string endStr, string idName)
        {
            StringBuilder html = new StringBuilder(); //存储总连接
            DataTable dt = null;
            DataTable dt_tmp = null;
            dt = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, psql);
            try
            {
                string rpList = GetSpceialPage(page, startStr, endStr, out string outRP);
                foreach (DataRow dr in dt.Rows)
                {
                    MatchCollection matchrp = Regex.Matches(rpList, "<asp:Repeater ID=\"(\\w*)\"(.*)>", RegexOptions.IgnoreCase);
                    string md = rpList;
                    foreach (Match m in matchrp)
                    {
                        string rp = GetRepeater(md, m.Groups[0].Value, out string OutRP);
                        dt_tmp = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, dic1[m.Groups[1].Value].Replace("$id", dr[idName].ToString()));
                        string newRp = GetSpceialRepeaterComplete(rp, dt_tmp);
                        md = md.Replace(OutRP, newRp);
                    }
                    MatchCollection matchid = Regex.Matches(md, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);
                    foreach (Match m in matchid)
                    {
                        md = md.Replace(m.Groups[0].Value, dr[m.Groups[1].Value].ToString());
                    }
                    md = Regex.Replace(md, "</?ItemTemplate>", "");
                    md = Regex.Replace(md, FLAG_END_Repeater, "");
                    md = Regex.Replace(md, "<asp:HiddenField.*/>", "").Trim();

                    html.Append(md);
                }
                return page.Replace(outRP, html.ToString());
            }
            catch (System.Exception e)
            {
                ErrTarget.SaveExceptionToLog(e);
                return page;
            }
        }


        /// <summary>
        /// Returns the trimmed text between the first s and the first e after it, and through outRP
        /// the whole span including both markers, so the caller replaces the markers too. When e
        /// does not follow s, both results are empty.
        /// </summary>
        private static string GetSpceialPage(string page, string s, string e, out string outRP)
        {
            int s_sp = page.IndexOf(s);
            int pos = page.IndexOf(e, s_sp);
            if (pos > s_sp)
            {
                string rp = page.Substring(s_sp + s.Length, pos - s_sp - s.Length);
                outRP = page.Substring(s_sp, pos - s_sp + e.Length);
                return rp.Trim();
            }
            outRP = "";
            return "";
        }

        /// <summary>
        /// Concatenates one copy of rp per row with each Eval token replaced by that row's column
        /// value, so an empty table gives an empty string. For example, a list-item template
        /// holding Eval("title") yields two items for two rows.
        /// </summary>
        private static string GetSpceialRepeaterComplete(string rp, DataTable dt)
        {
            string desc = "";
            string md;
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    md = rp;
                    MatchCollection matchid = Regex.Matches(rp, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);
                    foreach (Match m in matchid)
                    {
                        // A column name missing from the table makes the DataRow indexer throw;
                        // the error is logged and the whole repeater renders as empty.
                        md = md.Replace(m.Groups[0].Value, dr[m.Groups[1].Value].ToString());
                    }
                    desc += md;
                }
                return desc;
            }
            catch (System.Exception e)
            {
                ErrTarget.SaveExceptionToLog(e, desc, rp);
                return "";
            }
        }

        /// <summary>
        /// Finds start, then the first closing repeater tag after it. It returns the body without
        /// the opening tag and the ItemTemplate tags, trimmed, and through OutRP the full block
        /// from the opening tag through the closing tag, which callers then replace in the page.
        /// </summary>
        private static string GetRepeater(string page, string start, out string OutRP)
        {
            int pos = -1;
            int s_sp = page.IndexOf(start);
            pos = page.IndexOf(FLAG_END_Repeater, s_sp);
            // When no closing tag follows the start, both results are empty.
            if (pos > s_sp)
            {
                string s = page.Substring(s_sp + start.Length, pos - s_sp - start.Length); //匹配前后字符
                OutRP = page.Substring(s_sp, pos + FLAG_END_Repeater.Length - s_sp);
                return Regex.Replace(s, "</?ItemTemplate>", "").Trim();
            }
            OutRP = "";
            return "";
        }

        /// <summary>
        /// Works the same way as GetSpceialRepeaterComplete; GetMatchPage uses this copy.
        /// </summary>
        private static string GetRepeaterComplete(string rp, DataTable dt)
        {
            string desc = "";
            string md;
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    md = rp;
                    MatchCollection matchid = Regex.Matches(rp, "<%# ?Eval\\(\"(\\w*)\"\\) ?%>", RegexOptions.IgnoreCase);
                    foreach (Match m in matchid)
                    {
                        md = md.Replace(m.Groups[0].Value, dr[m.Groups[1].Value].ToString());
                    }
                    desc += md;
                }
                return desc;
            }
            catch (System.Exception e)
            {
                ErrTarget.SaveExceptionToLog(e, desc, rp);
                return "";
            }
        }

    }
}
