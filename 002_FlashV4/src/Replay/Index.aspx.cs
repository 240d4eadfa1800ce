/*
 * Shows one item from flist with its replies, one page at a time. The first query-string value,
 * such as 45_3.html, gives the item id and page number. LoadInit fills the item's fields, the
 * title tokens and a list of 14 random items from the same category. LoadData counts the Replays
 * rows whose pid is the item id and binds one page of them. LinkHtml builds paging links in the
 * same id_page.html form, so they parse back through GetParams.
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

namespace FlashV4.Replay
{
    public partial class Index : System.Web.UI.Page
    {
        #region 参数
        /// <summary>
        /// The first query-string value with .html removed, for example 45_3.
        /// </summary>
        private string ids = "";
        protected string id = "";
        protected string tid = "";
        protected string fid = "";
        protected string mapp = "";
        protected string pid;
        //栏目相关.
        protected string cid;
        protected string keys;
        protected string desc;
        protected string date;
        protected string cname;
        protected string cname1;
        protected string name;
        protected string JsStr ="";
        /// <summary>
        ///分页尺寸
        /// </summary>
        int PSize = 15;
        /// <summary>
        /// 当前页起始索引
        /// </summary>
        private int Pindex = 1;

        /// <summary>
        /// 分页样式尺寸
        /// </summary>
        int PGSize = 10;

        protected string PgEm;
        protected string PgNo;
        protected int Pcount;
        private int RowCount;
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {   
            // Without any query-string value there is nothing to look up, so the page renders with
            // its fields unset.
            if(Request.QueryString.Count<1)
            {
                return;
            } 
            // QueryString[0] is read by position, so a URL like /replay?45_3.html, which has no
            // key, still supplies 45_3.html.
            this.ids = Request.QueryString[0].Replace(".html", "");
            GetParams();
            if (!IsPostBack)
            {
                LoadInit();
                LoadData();
            } 
        }
        /// <summary>
        /// 获取相关参数.
        /// </summary>
        private void GetParams()
        {
            // For example, 45_3 splits into 45 and 3, giving id 45 and page 3; 45 alone keeps page
            // 1.
            string[] parts = this.ids.Split('_');
            if (parts.Length > 0)
            {
                this.id = parts[0];
            }
            // A page number is read only when exactly one underscore is present; a non-numeric
            // part leaves page 1.
            int p;
            if (parts.Length == 2 && int.TryParse(parts[1], out p))
            {
                this.Pindex = p;
            }
        }
        /// <summary>
        /// 页面打开加载.
        /// </summary>
        private void LoadInit()
        {
            global.GetMappInfo();
            // Session["mapp"] is read right after global.GetMappInfo and must hold a value, or
            // ToString throws outside any try.
            this.mapp = Session["mapp"].ToString();
            using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
            {
                if (SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                // The item is looked up in the DataConnStr database; an unknown id leaves no row,
                // and the page shows no item.
                DataTable dt = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, "select * from flist where id=@id", new SQLiteParameter[] { new SQLiteParameter("@id", id) });
                if (dt.Rows.Count == 0) return;
                DataRow dr = dt.Rows[0];
                // kid is the item's category. It is kept as cid for the related list and as fid
                // for the category name lookup.
                cid = dr["kid"].ToString();
                name = dr["name"].ToString();
                keys = global.AddKeys(dr["name"].ToString());
                this.fid =  dr["kid"].ToString();
                cname = SQLiteHelper.ExecuteScalar(conn, CommandType.Text,"select name from category where id=" + fid).ToString();
                // $cname1 is replaced before $cname, so the shorter token cannot consume the start
                // of the longer one. cname1 is not assigned here, and Replace with a null value
                // removes the token.
                this.Title = Title.Replace("$title", dr["name"].ToString()).Replace("$cname1", cname1).Replace("$cname", this.cname).Replace("$mapp", this.mapp);
                // The related list draws 14 random rows from the same category, which can include
                // the item itself.
                this.rp0.DataSource = SQLiteHelper.ExecuteDataView(conn, CommandType.Text, "select  id,name,url1 from flist where kid=" + cid + " order by random() limit 14");
            }
            // Binding happens after the connection is closed; the DataView already holds the rows.
            rp0.DataBind();
        }
        /// <summary>
        /// 加载数据.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Replies are read from DataConnStr, where replaya.aspx writes them.
                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd)
                    {
                        conn.SetPassword(SQLiteHelper.dbpwd);
                    }
                    if (Pindex == 1) Pcount = 0; //新开分页数量 获取所有数据量.
                    // "$page" is replaced after LoadInit has filled the other title tokens.
                    Title = this.Title.Replace("$page", this.Pindex.ToString());
                    string odstr = "order by id"; //0
                    string where = getWhere();
                    // The item id is bound as @pid in both the count and the page query.
                    RowCount = Convert.ToInt32(SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(id) from Replays where " + where, new SQLiteParameter[] { new SQLiteParameter("@pid", this.id) }));
                    // The page count rounds up: 31 replies at 15 per page give 2 full pages plus 1
                    // left over, so 3 pages.
                    Pcount = RowCount / PSize;
                    if (RowCount % PSize > 0) Pcount++;
                    // The offset skips earlier pages: page 3 becomes limit 30,15, which is replies
                    // 31 to 45.
                    string qstr = "select * from Replays where " + where + " " + odstr + " limit " + ((Pindex - 1) * PSize) + "," + PSize;
                    this.rpreplay.DataSource = SQLiteHelper.ExecuteDataView(conn, CommandType.Text, qstr, new SQLiteParameter[] { new SQLiteParameter("@pid", this.id) });
                    this.rpreplay.DataBind();
                    PgNo = LinkHtml(Pcount, Pindex, PGSize);
                }

            }
            #region 异常处理.
            catch (Exception ec)
            {
                Utility.ErrorHandler.GetErrorHandler().SaveExceptionToLog(ec);
                Utility.ErrorHandler.WebErrShow(ec.Message);
            }
            #endregion
        }
         /// <summary>
        /// 获取搜索条件.
        /// </summary>
        /// <returns></returns>
        private string getWhere()
        {
            return " pid=@pid";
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
            // The window spans PGroup pages on either side of the current one, clipped to 1 and
            // pcount. For example, page 15 of 30 with PGroup 10 lists pages 5 to 25, and both edge
            // link groups appear because 5 > 1 and 25 < 30.
            int i = pindex - PGroup;
            if (i < 1) i = 1;
            int j = pindex + PGroup;
            if (j > pcount) j = pcount; 
            // 首页 points at the id without a page part, which GetParams reads as page 1; 上一页 never
            // goes below page 1.
            if (i > 1)  //添加上一组的超链接 
            {
                htmlURL = string.Format("<a href=\"/replay?{0}.html\" >首页</a>  <a href=\"/replay?{0}_{1}.html\">上一页</a>", this.id,
                    pindex - 1 > 1 ? (pindex - 1) : 1);
            }
            // 下一页 is capped at pcount, and 尾页 always targets pcount.
            if (j < pcount)  //添加下一组的超链接 
            {
                downhtmlURL = string.Format(" <a href=\"/replay?{0}_{1}.html\">下一页</a>  <a  href=\"/replay?{0}_{2}.html\">尾页</a> ",
                    this.id,
                    pindex + 1 <= pcount ? pindex + 1 : pcount,
                    pcount
                    );
            }
            // With pcount 0 the range 1 to 0 is empty and neither edge group is added, so the
            // method returns an empty string.
            for (int k = i; k <= j; k++) //添加分页页码 
            {
                if (k == pindex)//如果是当前页,则使用粗体,红色显示 
                {
                    StrPage.Append("<strong>" + k.ToString() + "</strong>");
                }
                else
                {
                    // Links use the /replay?id_k.html form that GetParams splits on the
                    // underscore.
                    StrPage.Append(string.Format(" <a href=\"/replay?{0}_{1}.html\" title=\"第{1}页\">{1}</a> ",this.id, k));
                }
            }
            return htmlURL + StrPage.ToString() + downhtmlURL;
        }

    }
}
