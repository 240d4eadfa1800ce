/*
 * An ASP.NET Web Forms page for managing rows of the category table in a SQLite database.
 * Page_Load first calls @global.CheckBask, then binds the rplist repeater on the first request.
 * Button1 inserts and Button2 updates through a DBDOF_SqLite object built from form1 and the page
 * type; that object is created lazily once per request. Each row's links either load that row into
 * the form or delete it. Insert, update and delete then rebind the list, and caught errors are
 * logged and reported through the JsStr script.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SQLite;
using Utility;
using Utility.DB;
using Utility.Other;
using static Utility.ErrorHandler;
using Utility.FrameW;


namespace FlashV4.Bask
{
    [Table("category")]
    public class Category : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected TextBox name;
        protected TextBox id;
        protected TextBox odx;
        protected TextBox keys;
        protected TextBox des;
        protected Button Button1;
        protected Button Button2;
        protected Repeater rplist;
        protected string JsStr = "";
        protected int k = 1;
        private string qid;
        protected string backid;
        private DBDOF_SqLite dbd;
        private DBQUERYF_SqLite dbq;
        protected void Page_Load(object sender, EventArgs e)
        {
            @global.CheckBask();
            qid = Request.QueryString["id"];
            // A missing or empty id in the query string becomes "0".
            if (string.IsNullOrEmpty(qid)) { qid = "0"; }
            // Binding happens only on the first request; postbacks rebind from the handlers after
            // they write.
            if (!IsPostBack)
            {
                LoadData();
            }

        }
        private void LoadData()
        {
            using (SQLiteConnection sqlcon = new SQLiteConnection(global.DataConnStr))
            {
                // The password is applied only when SQLiteHelper.usePwd is set, before the query
                // opens the connection.
                if (SQLiteHelper.usePwd) sqlcon.SetPassword(SQLiteHelper.dbpwd);
                // Rows come out by odx descending, so a row with odx 5 is listed above one with
                // odx 2.
                rplist.DataSource = SQLiteHelper.ExecuteDataView(sqlcon, CommandType.Text, "select * from category  order by odx desc", new SQLiteParameter[0]);
            }
            rplist.DataBind();
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            if (dbd == null) dbd = new DBDOF_SqLite(this.form1, this.GetType(), global.DataConnStr);
            // A fresh id is written into the id box before Insert, so the form carries it.
            id.Text = dbd.GenID(id.ID).ToString();
            try
            {
                dbd.Insert();
            }
            catch (Exception ex)
            {
                ErrTarget.SaveExceptionToLog(ex);
                // On failure the list is still reloaded below, and JsStr shows the message.
                JsStr = JsShow.GetShow("操作出错.");
            }
            LoadData();
        }
        protected void Button2_Click(object sender, EventArgs e)
        {


            if (dbd == null) dbd = new DBDOF_SqLite(this.form1, this.GetType(), global.DataConnStr);
            try
            {

                // Convert.ToInt64 throws on non-numeric id text, and the catch handles it, so only
                // a number reaches the condition.
                dbd.Save("id=" + Convert.ToInt64(id.Text));
            }
            catch (Exception ex)
            {
                ErrTarget.SaveExceptionToLog(ex);
                JsStr = JsShow.GetShow("操作出错.");
            }
            LoadData();
        }
        protected void lbtn_mod(object sender, EventArgs e)
        {
            string qstr = (sender as LinkButton).CommandArgument;

            if (dbd == null) dbd = new DBDOF_SqLite(this.form1, this.GetType(), global.DataConnStr);
            try
            {
                // The row's CommandArgument is parsed as a number the same way; the list is not
                // rebound here.
                dbd.Read("id=" + Convert.ToInt64(qstr));

            }
            catch (Exception ex)
            {
                ErrTarget.SaveExceptionToLog(ex);
                JsStr = JsShow.GetShow("操作出错.");
            }

        }
        protected void lbtn_del(object sender, EventArgs e)
        {
            string qstr = (sender as LinkButton).CommandArgument;
            using (SQLiteConnection sqlcon = new SQLiteConnection(global.DataConnStr))
            {
                if (SQLiteHelper.usePwd) sqlcon.SetPassword(SQLiteHelper.dbpwd);
                // The id is sent as a parameter. This handler has no catch, so a failure here
                // propagates.
                SQLiteHelper.ExecuteNonQuery(sqlcon, CommandType.Text, "delete from  category  where id=@id", new SQLiteParameter[] { new SQLiteParameter("@id", qstr) });
            }
            LoadData();
        }
    }
}
