/*
 * Shows a single item. The first query-string value without ".html" is taken as the flist id.
 * LoadInit loads that row, looks up its category name through kid, and substitutes $title, $cname
 * and $mapp in the title. It binds the row to rp_file and up to 14 random rows from the same
 * category to rp0. When global.key is false and the id exceeds 15000, it writes a message instead
 * and stops. Exceptions are logged.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SQLite;

using Utility.DB;
namespace FlashV4.Flash
{
    public class Index : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected Repeater rp_file;
        protected Repeater rp0;

        protected string cname = "";
        protected string keys = "";
        protected string desc = "";
        protected string date = "";
        protected string mapp = "";
        protected string id = "";
        protected string cid = "";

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
        private string servername = "";

        protected string aname = "";
        protected string name1 = "";
        protected string afrom = "";
        protected string atime = "";
        protected string auser = "";
        protected string ades = "";
        protected string aview = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString.Count < 1)
            {  return;}
            id = Request.QueryString[0].Replace(".html", "");
            if (string.IsNullOrEmpty(id))
            { return; }

            if (!Page.IsPostBack)
            {
                LoadInit();
            }
        }
        private void LoadInit()
        {
            try
            {
                global.GetMappInfo();
                // If GetMappInfo leaves Session["mapp"] null, ToString throws and the catch below
                // logs it, so nothing is bound.
                mapp = Session["mapp"].ToString();

                // int.Parse throws on a non-numeric id, which is caught and logged with both
                // repeaters left unbound.
                if (!global.key && int.Parse(id) > 15000) //version process
                {
                    Response.Write(global.Host.Replace("www.", "") + 
                        "<h1>您是未注册版本（未注册版本不能显示大于15000的数据），只有注册版本才能显示所有数据! " +
                        "<br/>请到<a href='http://register.example'>register.example</a> 获取注册key</h1> ");
                    return;
                } 

                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd) { conn.SetPassword(SQLiteHelper.dbpwd); }
                   
                    DataTable dt = null;
                    DataRow r = null;
                    dt = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, "select * from flist where id=@id limit 1", new SQLiteParameter("@id", id));   
                    // Without a matching row cid stays empty, the related-items query below then
                    // fails, and the catch logs it before either repeater is bound.
                    if (dt.Rows.Count > 0)
                    {
                        r = dt.Rows[0];
                        aname = r["name"].ToString();

                        cid = r["kid"].ToString();
                        cname = SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select name from category where id=" + cid + " limit 1").ToString(); //cname
                        Title = Title.Replace("$title", r["name"].ToString()).Replace("$cname", cname).Replace("$mapp", mapp);
                        keys = global.AddKeys(r["keys"].ToString());
                    }

                    rp_file.DataSource = dt;  

                    // random() ordering picks a fresh set of up to 14 rows from the same category
                    // on each request, and that set can include the item itself.
                    rp0.DataSource = SQLiteHelper.ExecuteDataView(conn, CommandType.Text, "select id,name,url1 from flist where kid=" + cid + " order by random() limit 14");  
                }
                // Binding happens after the connection is disposed; this works because the
                // DataTable holds its rows in memory.
                rp_file.DataBind();
                rp0.DataBind();
               
            }
            catch (Exception err)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(err);
            }
        }
    }
}
