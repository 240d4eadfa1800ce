/*
 * Lists flist rows whose name contains the search text s, 20 per page, in an order chosen by o.
 * Page_Load stops early when there is no query string or s is empty. Otherwise, on the first GET,
 * it reads the page number p, and LoadData counts the matches, binds one page to rplist and builds
 * the paging text. LinkHtml rebuilds the links with s, o and p, so each page can be requested
 * again with the same search.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Text;
using System.Data;
using System.Data.SQLite;
using Utility.Other;
using Utility.DB;

namespace FlashV4.S
{ 
    /// <summary>
    /// 信息列表页面
    /// </summary>
    public partial class Index : System.Web.UI.Page
    {
        #region 参数
        private string ids = "";
        /// <summary>
        /// Search text after STR.ClearHtml; it is used for the LIKE match, the title and the links.
        /// </summary>
        protected string s = "";
        protected string cid = "";
        /// <summary>
        /// Sort selector from o; the switch in LoadData maps it to an ordering and title wording.
        /// </summary>
        protected string od = "0";
        protected string cname = "";
        protected string keys = "";
        protected string desc = "";
        protected string date = "";
        protected string mapp = "";
        #endregion

        /// <summary>
        ///分页尺寸
        /// </summary>
        int PSize = 20;
        /// <summary>
        /// 当前页起始索引
        /// </summary>
        protected int Pindex = 1;

        /// <summary>
        /// 分页样式尺寸
        /// </summary>
        int PGSize = 6;

        protected string PgEm;
        protected string PgNo;
        protected int Pcount;
        private int RowCount;
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString.Count < 1)
            {
                return;
            }
            // o and s pass through STR.ClearHtml before being used in the title, the query
            // parameter and the links.
            this.od = STR.ClearHtml(Request.QueryString["o"]);
            this.s = STR.ClearHtml(Request.QueryString["s"]);
            // An empty s returns before any query, so rplist stays unbound.
            if (string.IsNullOrEmpty(this.s))
            {
                return;
            }
            if (!IsPostBack)
            {
                // Only the first GET reads the page number; a missing or non-numeric "p" leaves page 1.
                int p;
                if (int.TryParse(Request.QueryString["p"], out p))
                {
                    this.Pindex = p;
                }
                LoadData();
            }
        }

        /// <summary>
        /// 加载数据.
        /// </summary>
        private void LoadData()
        {
            try
            {
                global.GetMappInfo();
                this.mapp = Session["mapp"].ToString();
                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd)
                    {
                        conn.SetPassword(SQLiteHelper.dbpwd);
                    }
                
                    // The search text doubles as the category name and feeds the keyword and
                    // description helpers.
                    this.cname = s;
                    this.keys = global.AddKeys(s);
                    this.desc = global.AddDesc(s);
                    // $page takes the page number before the switch, and $Od is replaced inside
                    // it.
                    Title = Title.Replace("$title", cname).Replace("$mapp", this.mapp).Replace("$page", Pindex.ToString());
                    if (Pindex == 1) Pcount = 0; //新开分页数量 获取所有数据量.
                    string odstr = "order by id desc"; //0
                    // Values 0, 2 and 4 all sort by id descending, 1 sorts by dtime and 3 by name.
                    // Only these five replace $Od, so any other o, including none, sorts by id and
                    // leaves $Od in the title.
                    switch (this.od)
                    {
                        case "0":
                            odstr = "order by id desc";
                            this.Title = Title.Replace("$Od", "按更新排序");
                            break;
                        case "1":
                            odstr = "order by dtime desc";
                            this.Title = Title.Replace("$Od", "按下载排序");
                            break;
                        case "2":
                            odstr = "order by id desc";
                            this.Title = Title.Replace("$Od", "按评分排序");
                            break;
                        case "3":
                            odstr = "order by name desc";
                            this.Title = Title.Replace("$Od", "按评分排序");
                            break;
                        case "4":
                            odstr = "order by id desc";
                            this.Title = Title.Replace("$Od", "按评分排序");
                            break;
                        default:
                            odstr = "order by id desc";
                            break;
                    }

                    string where = getWhere();
                    // The pattern wraps s in % signs, so s=abc matches any name containing abc; a
                    // % or _ inside s also acts as a LIKE wildcard.
                    RowCount = Convert.ToInt32(SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(id) from flist where " + where, new SQLiteParameter[] { new SQLiteParameter("@s", "%" + s + "%") }));
                    // The page count rounds up: 45 matches give 2 full pages and 5 left over, so 3
                    // pages.
                    Pcount = RowCount / PSize;
                    if (RowCount % PSize > 0) Pcount++;
                    // Page 3 becomes limit 40,20, which is rows 41 to 60 of the chosen ordering.
                    string qstr = "select * from flist where " + where + " " + odstr + " limit " + ((Pindex - 1) * PSize) + "," + PSize;
                    this.rplist.DataSource = SQLiteHelper.ExecuteDataView(conn, CommandType.Text, qstr, new SQLiteParameter[] { new SQLiteParameter("@s", "%" + s + "%") });
                    this.rplist.DataBind();
                    PgNo = LinkHtml(Pcount, Pindex, PGSize);
                    PgEm = string.Format("第{0}页/共{1}页 ", Pindex, Pcount);
                    // PgNo ends up as the links followed by PgEm, for example 第3页/共3页.
                    PgNo = LinkHtml(Pcount, Pindex, PGSize) + PgEm;
                }

            }
            #region 异常处理.
            catch (Exception ec)
            {
                // Errors are only logged, so a failed query shows an empty list with no message.
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ec);
            }
            #endregion
        }
        #region 方法.
        /// <summary>
        /// 获取搜索条件.
        /// </summary>
        /// <returns></returns>
        private string getWhere()
        {
            return " name like @s";
        } 
        /// <summary>
        /// 样式连接.
        /// </summary>
        /// <param name="pcount"></param>
        /// <param name="pindex"></param>
        /// <param name="PGroup"></param>
        /// <returns></returns>
        private string LinkHtml(int pcount, int pindex, int PGroup)  //显示分页链接 
        {
            string htmlURL = string.Empty;
            string downhtmlURL = string.Empty;
            StringBuilder StrPage = new StringBuilder();
            // URL-encoding s and o keeps spaces, ampersands and non-ASCII search text intact in
            // the links; a null becomes an empty value.
            string sq = HttpUtility.UrlEncode(this.s ?? "");
            string oq = HttpUtility.UrlEncode(this.od ?? "");
            // With PGroup 6, page 10 of 20 lists pages 4 to 16 and adds both edge link groups,
            // while page 1 of 3 lists pages 1 to 3 with neither.
            int i = pindex - PGroup;
            if (i < 1) i = 1;
            int j = pindex + PGroup;
            if (j > pcount) j = pcount; 
            if (i > 1)  //添加上一组的超链接 
            {
                htmlURL = string.Format("<a href=\"/s?s={0}&o={1}\" >首页</a>  <a href=\"/s?s={0}&o={1}&p={2}\">上一页</a>", sq, oq,
                    pindex - 1 > 1 ? (pindex - 1) : 1);
            }
            if (j < pcount)  //添加下一组的超链接 
            {
                downhtmlURL = string.Format(" <a href=\"/s?s={0}&o={1}&p={2}\">下一页</a>  <a  href=\"/s?s={0}&o={1}&p={3}\">尾页</a> ",
                    sq, oq,
                    pindex + 1 <= pcount ? pindex + 1 : pcount,
                    pcount
                    );
            }
            for (int k = i; k <= j; k++) //添加分页页码 
            {
                if (k == pindex)//如果是当前页,则使用粗体,红色显示 
                {
                    StrPage.Append("<strong>" + k.ToString() + "</strong>");
                }
                else
                {
                    StrPage.Append(string.Format(" <a href=\"/s?s={0}&o={1}&p={2}\" title=\"第{2}页\">{2}</a> ", sq, oq, k));
                }
            }
            return htmlURL + StrPage.ToString() + downhtmlURL;
        }

        #endregion
        
    }
}
