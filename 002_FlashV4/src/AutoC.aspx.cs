/*
 * Regenerates the static home page and a shared include file when a request finds site_info's
 * lastgen, in the DBConnStr database, unequal to today's day of the year. Page_Load claims the run
 * by updating that column, then calls Cre and GenInc. Both load a template from disk into the
 * shared page field and fill the shared dic of repeater-id-to-SQL entries. The queries run against
 * the DataConnStr database through MatchRepeaterSqLite, and each result is written to a file under
 * the site root. GenInc adds to the dic that Cre filled, so Cre must run first on a dictionary
 * created for this run.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Data.SQLite;
using Utility.DB;

namespace FlashV4 
{
    /// <summary>
    /// 自动生成相关页面.
    /// </summary>
    public partial class AutoC : System.Web.UI.Page
    {
        /// <summary>
        /// Working text of the template being filled. Cre and GenInc each replace it with a freshly
        /// read template and write it out before moving on.
        /// </summary>
        private string page = "";
        /// <summary>
        /// Created only when a generation run starts; every random offset and id threshold in both
        /// query sets comes from this one instance.
        /// </summary>
        private System.Random rand;
        /// <summary>
        /// Maps repeater ids found in the templates to the SQL that fills them. Cre sets keys
        /// through the indexer, and GenInc adds more with Add, which throws on a key already
        /// present.
        /// </summary>
        private Dictionary<string, string> dic;
        protected void Page_Load(object sender, EventArgs e)
        {
            #region 自动生成处理.
            // site_info lives in the DBConnStr database, while flist and category are read from
            // DataConnStr.
            using (SQLiteConnection conn = new SQLiteConnection(global.DBConnStr))
            {
                // Every connection in this file is given the same password when
                // SQLiteHelper.usePwd is set, before it is first used.
                if (SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                // lastgen holds only the day of the year (1 to 366), so a run on day 45 also
                // counts as current on day 45 of a later year. A zero count means no generation
                // has been recorded for today's number.
                if (SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(*) from site_info where lastgen=" + DateTime.Now.DayOfYear + "  limit 1").ToString() == "0") //跨天生成.
                {
                    // The update is the claim: it changes a row only if lastgen differs from
                    // today, and IS NOT also matches a NULL lastgen. A request whose update
                    // changes no row returns without generating.
                    if (SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "update site_info set lastgen=@d where lastgen is not @d", new SQLiteParameter("@d", DateTime.Now.DayOfYear)) == 0) return;
                    // Both are needed only by Cre and GenInc, so they are created just before
                    // those calls.
                    this.rand = new Random();
                    dic = new Dictionary<string, string>();
                    //读取模板
                    Cre();
                    //inc.
                    GenInc();
                }
            }
            #endregion
        }
        /// <summary>
        /// 生成首页页面.
        /// </summary>
        private void Cre()
        {
            // Any failure in reading, querying or writing is logged and reported as 生成错误 in the
            // response. Because the exception stops here, GenInc still runs afterwards.
            try
            {
                // The template must be read before GetInfo, which substitutes into the text this
                // call leaves in page.
                ReadTemplate(); //type=0 来至本地文件..
                using (SQLiteConnection conn = new SQLiteConnection(global.DBConnStr))
                {
                    if (SQLiteHelper.usePwd)
                    {
                        conn.SetPassword(SQLiteHelper.dbpwd);
                    }
                    GetInfo(conn); //填充web info.
                }
                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd)
                    {
                        conn.SetPassword(SQLiteHelper.dbpwd);
                    }
                    int rowcount = 0;
                    // The row count is cached in the session when present; otherwise the count is
                    // reduced by 100 to keep random offsets clear of the table end. The bound is kept
                    // at least 100, as on Index.aspx, so a catalogue under 200 rows starts every random
                    // panel at row 100 instead of throwing.
                    if (Session["rowcount"] == null)
                    {
                        // With 1,000 rows the bound is 900, so rand.Next(100, 900) gives offsets
                        // 100 to 899. The largest window, 45 rows, then ends by row 944, inside
                        // the table.
                        rowcount = Convert.ToInt32(SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(*)-100  from flist"));
                    }
                    else
                    {
                        rowcount = Convert.ToInt32(Session["rowcount"]);
                    }
                    if (rowcount < 100) rowcount = 100;
                    //自动更新类型的.
                    dic["rpl1"] = "select  id,name,url1  from flist  limit " + rand.Next(100, rowcount) + ",10";
                    // rpl1 to rpl3 each take 10 consecutive rows from their own random offset;
                    // Random.Next never returns the upper bound itself.
                    dic["rpl2"] = "select  id,name,url1  from flist  limit " + rand.Next(100, rowcount) + ",10";
                    dic["rpl3"] = "select  id,name,url1  from flist  limit " + rand.Next(100, rowcount) + ",10";
                    //是否自动.
                    dic["rpb1"] = "select  id,name,url1  from flist  order by dtime desc limit 5";
                    // rpb1 through rpd3 all share one query, the five most recently dated rows.
                    // Each key ending in a second 1 (rpb11, rpb21 and so on) takes 45 rows from a
                    // separate random offset.
                    dic["rpb11"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",45";
                    dic["rpb2"] = "select  id,name,url1  from flist  order by dtime desc limit 5";
                    dic["rpb21"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",45";
                    dic["rpb3"] = "select  id,name,url1  from flist  order by dtime desc limit 5";
                    dic["rpb31"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",45";
                    dic["rpc1"] = "select  id,name,url1  from flist  order by dtime desc limit 5";
                    dic["rpc11"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",45";
                    dic["rpc2"] = "select  id,name,url1  from flist  order by dtime desc limit 5";
                    dic["rpc21"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",45";
                    dic["rpc3"] = "select  id,name,url1  from flist  order by dtime desc limit 5";
                    dic["rpc31"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",45";
                    dic["rpd1"] = "select  id,name,url1  from flist  order by dtime desc limit 5";
                    dic["rpd11"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",45";
                    dic["rpd2"] = "select  id,name,url1  from flist  order by dtime desc limit 5";
                    dic["rpd21"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",45";
                    dic["rpd3"] = "select  id,name,url1  from flist  order by dtime desc limit 5";
                    dic["rpd31"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",45";
                    //专题区域....
                    dic["rphot"] = "select id,name  from flist  limit " + rand.Next(100, rowcount) + ",6";
                    // The remaining blocks differ only in row count, from 6 to 45, each drawn from
                    // its own random offset.
                    dic["rphot1"] = "select id,name  from flist limit " + rand.Next(100, rowcount) + ",14";
                    dic["rpr1"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",9";
                    dic["rpr2"] = "select  id,name  from flist limit " + rand.Next(100, rowcount) + ",45";
                    dic["rpr3"] = "select id,name  from flist  limit " + rand.Next(100, rowcount) + ",6";
                    dic["rprn"] = "select  id,name  from flist limit " + rand.Next(100, rowcount) + ",10";
                    //专题列表区域.
                    dic["rpj1"] = "select  id,name  from flist  limit " + rand.Next(100, rowcount) + ",8";
                    dic["rpj2"] = "select id,name  from flist limit " + rand.Next(100, rowcount) + ",6";
                    dic["rpj3"] = "select id,name,url1  from flist  limit " + rand.Next(100, rowcount) + ",6";
                    // GetMatchPage receives every key in dic together with the template text and
                    // returns the filled page, which replaces the working text.
                    page = Utility.Other.MatchRepeaterSqLite.GetMatchPage(conn, page, dic);
                    // Two item-index expressions left in the template become the literal letters T
                    // and O in the written file.
                    page = page.Replace("<%# Container.ItemIndex+1 %>", "T").Replace("<%# Container.ItemIndex+7 %>", "O");
                    //生成首页.
                    StreamWriter sw = new StreamWriter(Server.MapPath(@"/index.shtml"), false, System.Text.Encoding.Default);
                    // /index.shtml is overwritten (append is false) in Encoding.Default, the same
                    // encoding the template was read with.
                    sw.Write(page);
                    sw.Flush();
                    sw.Close();
                    // Success is reported only after the file has been closed.
                    this.Response.Write("生成完成");
                }
            }
            catch (Exception ec)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ec);
                this.Response.Write("生成错误");
            }

        }
        /// <summary>
        /// 填充网站信息.
        /// </summary>
        /// <param name="conn"></param>
        private void GetInfo(SQLiteConnection conn)
        {
            // Only the first site_info row is used. An empty table makes Rows[0] throw, and Cre's
            // catch logs it.
            DataTable dt = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, "select * from site_info  limit 1");
            DataRow dr = dt.Rows[0];
            // Both the $title token and the literal <%=mapp %> expression receive the site's title
            // column.
            this.page = this.page.Replace("$title", dr["title"].ToString());
            this.page = this.page.Replace("<%=mapp %>", dr["title"].ToString());
        }
        /// <summary>
        /// 读取模板页面.
        /// </summary>
        private void ReadTemplate()
        {
            // Encoding.Default is the server's ANSI code page, so the template is decoded with it,
            // and the output files are written back in the same encoding.
            StreamReader sr = new StreamReader(this.Server.MapPath(@"/Template/index.html"), Encoding.Default);
            this.page = sr.ReadToEnd();
            sr.Close();
        }
        /// <summary>
        /// 加入全局 inc 的..首页,列表,显示页面生成...
        /// </summary>
        /// <returns></returns>
        public bool GenInc()
        {
            #region 注释
                // Each of the six rpa entries picks 7 categories in random order. They are read by
                // key for the category blocks below and also stay in dic for GetMatchPage.
                dic.Add("rpa1", "select * from category order by random() limit 7");
                dic.Add("rpa2", "select * from category order by random() limit 7");
                dic.Add("rpa3", "select * from category order by random() limit 7");
                dic.Add("rpa4", "select * from category order by random() limit 7");
                dic.Add("rpa5", "select * from category order by random() limit 7");
                dic.Add("rpa6", "select * from category order by random() limit 7");
                // Each letter block takes up to 15 rows whose fchar equals that letter and whose
                // id exceeds a random value from 0 to 9,999. A high draw can leave a block with
                // fewer rows or none.
                dic.Add("rpia", "select id,name  from flist where fchar='a' and id>"+rand.Next(10000) + " limit 15");
                dic.Add("rpib", "select id,name  from flist where fchar='b' and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpic", "select id,name  from flist where fchar='c'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpid", "select id,name  from flist where fchar='d'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpie", "select id,name  from flist where fchar='e'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpif", "select id,name  from flist where fchar='f'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpig", "select id,name  from flist where fchar='g'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpih", "select id,name  from flist where fchar='h'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpii", "select id,name  from flist where fchar='i'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpij", "select id,name  from flist where fchar='j'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpik", "select id,name  from flist where fchar='k'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpil", "select id,name  from flist where fchar='l'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpim", "select id,name  from flist where fchar='m'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpin", "select id,name  from flist where fchar='n'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpip", "select id,name  from flist where fchar='p'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpiq", "select id,name  from flist where fchar='q'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpir", "select id,name  from flist where fchar='r'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpis", "select id,name  from flist where fchar='s'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpit", "select id,name  from flist where fchar='t'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpiw", "select id,name  from flist where fchar='w'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpix", "select id,name  from flist where fchar='x'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpiy", "select id,name  from flist where fchar='y'  and id>" + rand.Next(10000) + " limit 15");
                dic.Add("rpiz", "select id,name  from flist where fchar='z'  and id>" + rand.Next(10000) + " limit 15");
            #endregion
                Dictionary<string, string> tmpdic = new Dictionary<string, string>();
                // tmpdic is shared by all six category blocks, and its query keeps the $id token.
                // The random threshold is drawn once, so every category's sub-list uses the same
                // minimum id.
                tmpdic.Add("rp", "select id,name  from flist where  kid=$id  and id>" + rand.Next(10000) + " limit 6");
            // Only the file and database work sits inside the try. A failure here is logged and
            // reported as false, a result Page_Load does not read.
            try
            {
                // Loading this second template replaces page, dropping the home page text Cre has
                // already written.
                StreamReader sr = new StreamReader(System.Web.HttpContext.Current.Server.MapPath(@"/template/index_ircmd.html"), Encoding.Default);
                page = sr.ReadToEnd();
                sr.Close();
                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd)
                    {
                        conn.SetPassword(SQLiteHelper.dbpwd);
                    }
                    // Each call gets one category query, tmpdic, the opening tag of the matching
                    // repeater, an end comment marker and the column name id. The tag and marker
                    // must appear in the template exactly as written here.
                    page = Utility.Other.MatchRepeaterSqLite.GetSpecialPage(conn, page, dic["rpa1"], tmpdic, "<asp:Repeater ID=\"rpa1\" runat=\"server\" OnItemDataBound=\"Repeter_ItemDataBound\">", "<!--reg-->", "id");
                    page = Utility.Other.MatchRepeaterSqLite.GetSpecialPage(conn, page, dic["rpa2"], tmpdic, "<asp:Repeater ID=\"rpa2\" runat=\"server\" OnItemDataBound=\"Repeter_ItemDataBound\">", "<!--reg2-->", "id");
                    page = Utility.Other.MatchRepeaterSqLite.GetSpecialPage(conn, page, dic["rpa3"], tmpdic, "<asp:Repeater ID=\"rpa3\" runat=\"server\" OnItemDataBound=\"Repeter_ItemDataBound\">", "<!--reg3-->", "id");
                    page = Utility.Other.MatchRepeaterSqLite.GetSpecialPage(conn, page, dic["rpa4"], tmpdic, "<asp:Repeater ID=\"rpa4\" runat=\"server\" OnItemDataBound=\"Repeter_ItemDataBound\">", "<!--reg4-->", "id");
                    page = Utility.Other.MatchRepeaterSqLite.GetSpecialPage(conn, page, dic["rpa5"], tmpdic, "<asp:Repeater ID=\"rpa5\" runat=\"server\" OnItemDataBound=\"Repeter_ItemDataBound\">", "<!--reg5-->", "id");
                    page = Utility.Other.MatchRepeaterSqLite.GetSpecialPage(conn, page, dic["rpa6"], tmpdic, "<asp:Repeater ID=\"rpa6\" runat=\"server\" OnItemDataBound=\"Repeter_ItemDataBound\">", "<!--reg6-->", "id");
                    // dic still carries Cre's keys besides the rpa and rpi entries, and all of
                    // them are handed to GetMatchPage with this template.
                    page = Utility.Other.MatchRepeaterSqLite.GetMatchPage(conn, page, dic);
                    // /inc/index_ircmd.html is overwritten in the same encoding the template was
                    // read with.
                    StreamWriter sw = new StreamWriter(HttpContext.Current.Server.MapPath(@"/inc/index_ircmd.html"), false, System.Text.Encoding.Default);
                    sw.Write(page);
                    sw.Flush();
                    sw.Close();
                }

            }
            catch (Exception ec)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ec);
                return false;
            } 
            return true;
        }

    }
}
