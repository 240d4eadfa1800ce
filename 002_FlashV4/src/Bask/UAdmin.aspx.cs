/*
 * Maintains admin accounts, with Page_Load calling global.CheckBask on every request before
 * anything else. The repeater lists every admin row. Add and save hand the page's form and type to
 * DBDOF_SqLite, whose class carries Table("admin"), after a non-empty password is replaced by its
 * upper-cased SHA hash to match what Login compares. Edit links read one row by id, and delete
 * links remove a row unless it is the only one. All handlers except edit reload the list
 * afterward.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SQLite;
using Utility;
using Utility.DB;

namespace FlashV4.Bask
{
    [Table("admin")]
    public class UAdmin : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected TextBox username;
        protected TextBox password;
        protected TextBox lgtimes;
        protected TextBox id;
        protected Button Button1;
        protected Button Button2;
        protected Repeater rplist;

        /// <summary>
        /// Created lazily by whichever handler needs them; the page object is rebuilt on each
        /// request, so they never carry over between postbacks.
        /// </summary>
        private Utility.FrameW.DBDOF_SqLite dbd;
        private Utility.FrameW.DBQUERYF_SqLite dbq;

        protected string JsStr = "";
        protected int k = 1;
        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckBask();
            if (!Page.IsPostBack)
            {
                LoadData();
            }
        }
        private void LoadData() {

            if (dbq == null) {
                dbq = new Utility.FrameW.DBQUERYF_SqLite(this.form1, this.GetType(), global.DBConnStr);
            }
            this.rplist.DataSource = dbq.Select("select * from admin");
            this.rplist.DataBind();
        }
 
       
        protected void Button1_Click(object sender, EventArgs e)
        {
            if (dbd == null) { dbd = new Utility.FrameW.DBDOF_SqLite(this.form1, this.GetType(), global.DBConnStr); }
            // GenID is keyed by the id control's ID, and its result is written into the id text
            // box before Insert runs.
            id.Text = dbd.GenID(id.ID).ToString();
            // An empty password box is left unhashed; a non-empty one is hashed so the stored
            // value matches the hash Login compares.
            if (password.Text.Trim().Length > 0)
            { password.Text = global.SHA(password.Text).ToUpper(); }
            try {  dbd.Insert(); }
            catch (Exception err)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(err);
                JsStr = Utility.Other.JsShow.GetShow("添加数据错误.");
            }
            LoadData();
        }

        protected void Button2_Click(object sender, EventArgs e)
        {
            if (dbd == null) { dbd = new Utility.FrameW.DBDOF_SqLite(this.form1, this.GetType(), global.DBConnStr); }
            if (password.Text.Trim().Length > 0)
            { password.Text = global.SHA(password.Text).ToUpper(); }
            try {
                // long.Parse turns the id box into a number before it is joined into the
                // condition; non-numeric text throws, and the catch logs it and shows the
                // save-error alert.
                dbd.Save("id=" + long.Parse(id.Text)); }
            catch (Exception err)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(err);
                JsStr = Utility.Other.JsShow.GetShow("保存数据错误.");
            }
            LoadData();
        }

        protected void lbtn_mod(object sender, EventArgs e)
        {
            string _id = (sender as LinkButton).CommandArgument;
            if (dbd == null) { dbd = new Utility.FrameW.DBDOF_SqLite(this.form1, this.GetType(), global.DBConnStr); }
            try {
                // The row is chosen by the link's CommandArgument; a non-numeric argument throws
                // and is logged with a read-error alert, and the list is not reloaded here.
                dbd.Read("id=" + long.Parse(_id));
            }
            catch (Exception err)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(err);
                JsStr = Utility.Other.JsShow.GetShow("读取数据错误.");
            }
        }
        protected void lbtn_del(object sender, EventArgs e)
        {
            string _id = (sender as LinkButton).CommandArgument;
            using (SQLiteConnection conn = new SQLiteConnection(global.DBConnStr))
            {
                if (SQLiteHelper.usePwd) { conn.SetPassword(SQLiteHelper.dbpwd); }
                // Counts all admins; with exactly one left the delete is refused, so this page
                // never empties the table. With two or more, the row with the link's id is
                // deleted.
                if (Convert.ToInt32(SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(*) from  admin")) == 1)
                {
                    JsStr = Utility.Other.JsShow.GetShow("最后一个管理员了，不允许删除！");
                }
                else
                {
                    SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "delete from  admin  where id=@id", new SQLiteParameter("@id", _id));
                }  
            }
            LoadData();
        }
    }
}
