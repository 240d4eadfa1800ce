/*
 * Renders one category's listing. The first query-string value, with ".html" removed, is split on
 * "_" into category id, optional sort code and page number, and nothing loads when the category id
 * is empty. LoadData counts the category's rows in flist, derives the page count, fetches one page
 * of 40 rows in the chosen order and binds them. It then builds pager links back to /class1 in the
 * same cid_od_page form, fills the name, keys and description from the category table, and
 * substitutes $Od, $title, $mapp and $page in the title. Errors are logged, and the page renders
 * with whatever fields were already set.
 */
using Utility.DB;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SQLite;
using System.Text;

namespace FlashV4.Class1
{
    public class index : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected Repeater rplist;

        protected string cid = "";
        private string ids = "";
        protected string od = "0";
        protected string cname = "";
        protected string keys = "";
        protected string desc = "";
        protected string date = "";
        protected string mapp = "";
        /// <summary>
        /// PSize rows per page, and PGSize pages shown on each side of the current one in the
        /// pager.
        /// </summary>
        private int PSize = 40; //每页数目
        protected int Pindex = 1;
        private int PGSize = 6;        //每组数目
        protected string PgEm; //页面描述
        protected string PgNo; //链接页码
        protected int Pcount;
        private int RowCount;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString.Count < 1)
            {  return; }
            // QueryString[0] is the first value whatever its key, so "?12_1_3.html" yields
            // "12_1_3".
            ids = Request.QueryString[0].Replace(".html", "");
            GetParams();
            if (string.IsNullOrEmpty(cid))
            { return; }
            if (!Page.IsPostBack)
            {
                LoadData();
            }
        }
        /// <summary>
        /// Examples: "12" gives cid 12 on page 1; "12_3" gives page 3; "12_1_3" gives sort 1 on
        /// page 3. A non-numeric page falls back to 1, an empty sort part becomes "0", and four or
        /// more parts keep only cid.
        /// </summary>
        private void GetParams()
        {
            string[] qdata =ids.Split('_');
            if (qdata.Length > 0)
            { cid = qdata[0]; }

            if(qdata.Length==2)
            { if (!int.TryParse(qdata[1], out Pindex)) Pindex = 1; }
            if (qdata.Length == 3)
            {
                od = qdata[1];
                if (!int.TryParse(qdata[2], out Pindex)) Pindex = 1;
            }
            if(string.IsNullOrEmpty(od))
            { od = "0"; }
        }

        private void LoadData()
        {
            try
            {
                global.GetMappInfo();
                mapp = Session["mapp"].ToString();
                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd) { conn.SetPassword(SQLiteHelper.dbpwd); }
                    if (Pindex == 1) {  Pcount = 0; }

                    string wod = "order by id desc";
                    // Codes "2" and "4" sort like "0"; any other code keeps the default id order
                    // and leaves $Od unreplaced in the title.
                    switch (od)
                    {
                        case "0":
                            wod = "order by id desc";
                            Title = Title.Replace("$Od", "按更新排序");
                            break;
                        case "1":
                            wod = "order by dtime desc";
                            Title = Title.Replace("$Od", "按下载排序");
                            break;
                        case "2":
                            wod = "order by id desc";
                            Title = Title.Replace("$Od", "按评分排序");
                            break;
                        case "3":
                            wod = "order by name desc";
                            Title = Title.Replace("$Od", "按评分排序");
                            break;
                        case "4":
                            wod = "order by id desc";
                            Title = Title.Replace("$Od", "按评分排序");
                            break;
                    }
                    string strSQL;
                    string wstr = getWhere();
                    // getWhere's clause uses @cid, so every query built from it must pass that
                    // parameter.
                    RowCount = Convert.ToInt32(SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(id) from flist where " + wstr, new SQLiteParameter("@cid", cid)));
                    // When global.key is false the count is capped at 1000, which limits the
                    // listing to 25 pages of 40.
                    if (!global.key)
                    {
                        RowCount = (RowCount > 1000) ? 1000 : RowCount; // version proceess
                    }
                    // Ceiling division: 85 rows gives 85/40 = 2 with remainder 5, so 3 pages.
                    Pcount = RowCount / PSize;
                    if (RowCount % PSize > 0)
                    { Pcount++; }
                    // The offset skips earlier pages; page 3 gives "limit 80,40".
                    strSQL = "select * from flist where " + wstr + " " + wod + " limit " + (Pindex - 1) * PSize + "," + PSize;

                    rplist.DataSource = SQLiteHelper.ExecuteDataView(conn, CommandType.Text, strSQL, new SQLiteParameter("@cid", cid)); 
                      
                    rplist.DataBind();
                    PgNo = LinkHtml(Pcount, Pindex, PGSize);
                    PgEm = string.Format("第{0}页/共{1}页 ", Pindex, Pcount);
                    // The final pager is the links followed by "page x of y" text.
                    PgNo = LinkHtml(Pcount, Pindex, PGSize) + PgEm;

                    SQLiteDataReader dr = SQLiteHelper.ExecuteReader(conn, CommandType.Text, "select * from category where id=@cid limit 1", new SQLiteParameter("@cid", cid));
                    if (dr.Read())
                    {
                        cname = dr["name"].ToString();
                        keys = global.AddKeys(dr["keys"].ToString());
                        desc = global.AddDesc(dr["des"].ToString());
                        date = global.AddDate(System.DateTime.Now.ToString());
                    }
                    // The reader is closed before the using block disposes the connection.
                    if (!dr.IsClosed) { dr.Close(); }
                    Title = Title.Replace("$title", cname).Replace("$mapp", mapp).Replace("$page", Pindex.ToString());
                }
            }
            catch (Exception err)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(err);
            }
        }
        private string getWhere()
        {
            return "kid=@cid";
        }
        /// <summary>
        /// Shows page numbers from pindex-PGroup to pindex+PGroup, clamped to 1..pcount, with the
        /// current page in strong. First/previous links appear only when the window starts above 1,
        /// and next/last links only when it ends below pcount. For example, pcount 20, pindex 10
        /// and PGroup 6 give pages 4–16, previous to 9, next to 11 and last to 20. When pcount is 0
        /// the loop produces nothing.
        /// </summary>
        private String LinkHtml(int pcount, int pindex, int PGroup)
        {
            string pfirst = string.Empty;
            string plast = string.Empty;
            StringBuilder sb = new StringBuilder();
            int p1 = pindex - PGroup;
            if (p1 < 1) { p1 = 1; }
            int p2 = pindex + PGroup;
            if (p2 > pcount) { p2 = pcount; }
            if (p1 > 1)
            {
                pfirst = string.Format("<a href=\"/class1?{0}_{1}_1.html\" >首页</a>  <a href=\"/class1?{0}_{1}_{2}.html\">上一页</a>",
                    cid, HttpUtility.HtmlEncode(od), ((pindex - 1) > 1) ? (pindex - 1) : 1);
            }
            if (p2 < pcount)
            {
                string linkS = " <a href=\"/class1?{0}_{1}_{2}.html\">下一页</a>  <a  href=\"/class1?{0}_{1}_{3}.html\">尾页</a> ";
                plast = string.Format(linkS, cid, HttpUtility.HtmlEncode(od), ((pindex + 1) <= pcount) ? (pindex + 1) : pcount, pcount);
            }
            for (int ii = p1; ii <= p2; ii++)
            {
                if (ii == pindex)
                    sb.Append("<strong>" + ii.ToString() + "</strong>");
                else sb.Append(string.Format(" <a href=\"/class1?{0}_{1}_{2}.html\" title=\"第{2}页\">{2}</a> ", cid, HttpUtility.HtmlEncode(od), ii));
            }
            return pfirst + sb.ToString() + plast;

        }
    }
}
