/*
 * Category listing page. The bare query-string token, for example 12_1_3.html, is reduced to ids
 * and split by GetParams into category id, order code and page number. LoadData then counts the
 * category's rows in flist, works out the page count, binds one page of rows to rplist, builds the
 * pager with LinkHtml and reads the category's name, keywords and description. The order code and
 * page number also fill placeholders in the page Title. Requests with no query string or no
 * category id render without loading data.
 */
#region 
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Utility.DB;
using static Utility.ErrorHandler;
using System.Text;
using System.Data;
using Utility.Other;
using System.Data.SQLite;
#endregion

namespace FlashV4.Class
{
    public partial class Index : System.Web.UI.Page
    {
        /// <summary>
        /// First query-string value with ".html" removed, such as 12_1_3.
        /// </summary>
        private string ids = "";
        protected string cid = "";
        protected string od = "0";
        protected string cname = "";

        protected string keys = "";
        protected string desc = "";
        protected string mapp = "";
        private int PSize = 15;//每页数量
        protected int Pindex = 1;//当前页
        protected string PgEm;//页码描述
        protected string PgNo;//页码列表
        protected int Pcount;
        private int PGSize = 6;//显示多少页码
        private int RowCount = 0;
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString.Count < 1)
            {
                return;
            }
            // A query string like ?12_1_3.html has no name, so the value is read by position.
            ids = Request.QueryString[0].Replace(".html", "");
            GetParams();
            if (string.IsNullOrEmpty(cid))
            {
                return;
            }
            if (!IsPostBack)
            {
                LoadData();
            }
        }

        /// <summary>
        /// 获取数据选项参数
        /// </summary>
        private void GetParams()
        {
            // Examples: "12" gives cid 12 and page 1; "12_4" gives page 4; "12_1_4" gives order 1
            // and page 4. A page part that is not a number falls back to 1, and with four or more
            // parts only cid is taken.
            string[] parts = ids.Split('_');
            if (parts.Length > 0)
            {
                cid = parts[0];
            }
            if (parts.Length == 2)
            {
                if (!int.TryParse(parts[1], out Pindex)) Pindex = 1;
            }
            if (parts.Length == 3)
            {
                od = parts[1];
                if (!int.TryParse(parts[2], out Pindex)) Pindex = 1;
            }
            // Covers a token like 12__3, where the order part is empty.
            if (string.IsNullOrEmpty(od))
            {
                od = "0";
            }
        }
        #region 载数据
        /// <summary>
        /// 载数据
        /// </summary>
        private void LoadData()
        {
            try
            {
                global.GetMappInfo();
                mapp = Session["mapp"].ToString();
                if (Pindex == 1)
                {
                    Pcount = 0;
                }
                //排序
                string osql = "order by id desc";

                // Codes 0, 2 and 4 sort by id, 1 by dtime and 3 by name; any other code keeps id
                // order and leaves $Od in the title.
                switch (od)
                {

                    case "0":
                        osql = "order by id desc";
                        Title = Title.Replace("$Od", "按更新排序");
                        break;
                    case "1":
                        osql = "order by dtime desc";
                        Title = Title.Replace("$Od", "按下载排序");
                        break;
                    case "2":
                        osql = "order by id desc";
                        Title = Title.Replace("$Od", "按评分排序");
                        break;
                    case "3":
                        osql = "order by name desc";
                        Title = Title.Replace("$Od", "按评分排序");
                        break;
                    case "4":
                        osql = "order by id desc";
                        Title = Title.Replace("$Od", "按评分排序");
                        break;
                }
                //条件
                string wsql = getWhere();

                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd)
                        conn.SetPassword(SQLiteHelper.dbpwd);

                    // Counting uses the same where clause and @cid parameter as the page query
                    // below, so the page count matches the rows listed.
                    RowCount =
                        Convert.ToInt32(SQLiteHelper.ExecuteScalar(conn, CommandType.Text,
                                                                   "select count(*) from flist where " + wsql,
                                                                   new SQLiteParameter[] { new SQLiteParameter("@cid", cid) }));
                    // Without global.key the count is capped at 1000, which limits paging to 67
                    // pages of 15.
                    if (!global.key)
                    {
                        RowCount = RowCount > 1000 ? 1000 : RowCount;
                    }
                    // Ceiling division: 31 rows give 31/15 = 2 with remainder 1, so 3 pages; 0
                    // rows give 0 pages.
                    Pcount = RowCount / PSize;
                    if (RowCount % PSize > 0)
                        Pcount++;

                    // SQLite limit offset,count: page 3 becomes limit 30,15.
                    string sql = "select * from flist where " + wsql + " " + osql + " limit " + (Pindex - 1) * PSize + "," +
                                 PSize;


                    rplist.DataSource = SQLiteHelper.ExecuteDataView(conn, CommandType.Text, sql,
                                                                     new SQLiteParameter[] { new SQLiteParameter("@cid", cid) });
                    rplist.DataBind();

                    // 页码
                    PgNo = LinkHtml(Pcount, Pindex, PGSize);
                    PgEm = string.Format("第{0}页/共{1}页 ", Pindex, Pcount);
                    PgNo = LinkHtml(Pcount, Pindex, PGSize) + PgEm;

                    SQLiteDataReader dc =
                        SQLiteHelper.ExecuteReader(conn, CommandType.Text, "select * from category where id=@cid",
                                                   new SQLiteParameter[] { new SQLiteParameter("@cid", cid) });
                    // Only the first category row is read; if none matches, cname, keys and desc
                    // stay empty.
                    if (dc.Read())
                    {
                        cname = dc["name"].ToString();
                        keys = global.AddKeys(dc["keys"].ToString());
                        desc = global.AddDesc(dc["des"].ToString());
                    }
                    if (!dc.IsClosed)
                        dc.Close();
                    // Runs after the category lookup so that $title gets the category name.
                    Title = Title.Replace("$title", cname).Replace("$mapp", mapp).Replace("$page", Pindex.ToString());
                }
            }
            catch (Exception ex)
            {

                // Any failure is logged, and the page renders with whatever fields were set so
                // far.
                ErrTarget.SaveExceptionToLog(ex);
            }
        }
        #endregion
        private string getWhere()
        {
            return "kid=@cid";
        }
        /// <summary>
        /// 生成页码列表
        /// </summary>
        /// <param name="pcount">总页数</param>
        /// <param name="pindex">当前页</param>
        /// <param name="PGroup">显示群数</param>
        /// <returns></returns>
        private string LinkHtml(int pcount, int pindex, int PGroup)
        {
            // Window example: pcount 20, pindex 10 and PGroup 6 give pages 4 to 16, with
            // first/previous links because 4 > 1 and next/last links because 16 < 20. With pcount
            // 0 the window is 1 to 0 and no links are produced.
            string fpage = string.Empty;
            string npage = string.Empty;
            StringBuilder links = new StringBuilder();
            int sNum = pindex - PGroup;
            if (sNum < 1)
                sNum = 1;
            int eNum = pindex + PGroup;
            if (eNum > pcount)
                eNum = pcount;
            if (sNum > 1)
            {
                // Links use the cid_od_page.html form that GetParams parses back; the previous
                // link never goes below page 1.
                fpage = string.Format("<a href=\"/class?{0}_{1}_1.html\" >首页</a>  <a href=\"/class?{0}_{1}_{2}.html\">上一页</a>", cid, HttpUtility.HtmlEncode(od), (pindex - 1 > 1 ? pindex - 1 : 1));
            }
            if (eNum < pcount)
            {
                npage = string.Format(" <a href=\"/class?{0}_{1}_{2}.html\">下一页</a>  <a  href=\"/class?{0}_{1}_{3}.html\">尾页</a> ", cid, HttpUtility.HtmlEncode(od), (pindex + 1 <= pcount ? pindex + 1 : pcount), pcount);
            }
            for (int i = sNum; i <= eNum; i++)
            {
                if (i == pindex)
                {
                    links.Append("<strong>" + i.ToString() + "</strong>");
                }
                else
                {
                    links.Append(string.Format(" <a href=\"/class?{0}_{1}_{2}.html\" title=\"第{2}页\">{2}</a> ", cid, HttpUtility.HtmlEncode(od), i));
                }
            }
            return fpage + links.ToString() + npage;
        }
    }
}
