/*
 * Shows the public detail page for one flist record chosen by the first query string value.
 * Page_Load strips ".html" from that value to get the id. On first load only, LoadInit looks up
 * the record, fills the category name, keywords and page title, and binds the record and its ten
 * newest replays to two repeaters. With no query string, or with an empty id, nothing is loaded.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using static Utility.ErrorHandler;
using Utility.FrameW;
using Utility.DB;

namespace FlashV4.Play
{
    public class Index : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected string cname = "";
        protected string keys = "";
        protected string desc = "";
        protected string date = "";
        protected string mapp = "";
        protected string id = "";
        protected string cid = "";
        /// <summary>
        /// 文件地址
        /// </summary>
        protected string furl = "";
        protected string furl1 = "";
        protected string furl2 = "";
        protected string score = "";
        protected string scorenum = "";
        protected string recmd1 = "";
        protected string recmd2 = "";
        protected string recmd3 = "";
        protected string fname = "";
        protected string gameid = "";
        protected string aname = "";
        protected string name1 = "";
        protected string afrom = "";
        protected string atime = "";
        protected string auser = "";
        protected string ades = "";
        protected string aview = "";

        protected System.Web.UI.WebControls.Repeater rp_file;
        /// <summary>
        /// 评论列表
        /// </summary>
        protected System.Web.UI.WebControls.Repeater rpreplay;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString.Count < 1)
            { return; }
            // QueryString[0] is the value of the first entry, so a request such as ?123.html gives
            // the id "123".
            id = Request.QueryString[0].Replace(".html", "");
            if (string.IsNullOrEmpty(id))
            {   return;  }
            if (!IsPostBack)
            {
                LoadInit();
            }
        }
        private void LoadInit()
        {
            try
            {
                global.GetMappInfo();
                // This is read right after global.GetMappInfo(). If the session has no "mapp"
                // entry, ToString throws, the catch logs the error and the page is left unfilled.
                mapp = Session["mapp"].ToString();
                ////没有key只显示参数id不大于15000的数据
                if (!global.key && int.Parse(id) > 15000)
                {
                    Response.Write(@"<h1>您是未注册版本（未注册版本不能显示大于15000的数据），只有注册版本才能显示所有数据! <br/>请到<a href='http://regsite.example'>regsite.example</a> 获取注册key</h1> ");
                    return;
                }
                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd) { conn.SetPassword(SQLiteHelper.dbpwd); }
                    DataTable dt = null;
                    DataRow dr = null;
                    dt = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, "select  * from flist where id=@id limit 1", new SQLiteParameter("@id", id));
                    if (dt.Rows.Count > 0)
                    {
                        dr = dt.Rows[0];
                        aname = dr["name"].ToString();
                        cid = dr["kid"].ToString();
                        cname = SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select  name from category where id=@cid limit 1", new SQLiteParameter("@cid", cid)).ToString();
                        // Fills the $title, $cname and $mapp placeholders in the title from the
                        // markup. For example, "$title - $cname" with record name A and category B
                        // becomes "A - B".
                        this.Title = Title.Replace("$title", dr["name"].ToString()).Replace("$cname", cname).Replace("$mapp", mapp);
                        keys = global.AddKeys(dr["keys"].ToString());
                    }
                    // The table is bound even when it is empty, so an unknown id renders no rows.
                    // Both sources are in-memory DataTable data, which is why DataBind can run
                    // after the connection is disposed.
                    rp_file.DataSource = dt;
                    rpreplay.DataSource = SQLiteHelper.ExecuteDataView(conn, CommandType.Text, "select * from replays where pid=@id order by id desc " + " limit 10", new SQLiteParameter("@id", id));
                }

                rp_file.DataBind();
                rpreplay.DataBind();
            }
            catch (Exception ex)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex); return;
            }
        }


    }
}
