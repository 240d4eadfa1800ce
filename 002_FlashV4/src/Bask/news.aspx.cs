/*
 * Back-office list of flist records with a category dropdown, paging, add, save, edit and delete.
 * The first GET only binds the category dropdown. Rows appear once a postback calls LoadData,
 * either from the search button or from a linkHtml page number posted by the pager. LoadData runs
 * a paged query through DBQUERYF_SqLite over form1 and keeps the reported count in ViewState so
 * later postbacks pass it back in. Save, insert and edit use a DBDOF_SqLite created on first use
 * and bound to the same form, and delete uses a parameterized command.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using Utility;
using Utility.Other;
using static Utility.ErrorHandler;
using Utility.FrameW;
using Utility.DB;

namespace FlashV4.Bask
{
    /// <summary>
    ///  游戏列表处理
    /// </summary>
    [Table("flist")]
    public class FList : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.DropDownList kid;
        protected System.Web.UI.WebControls.TextBox name;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.Button Button3;
        protected System.Web.UI.WebControls.TextBox id;
        protected System.Web.UI.WebControls.TextBox url;
        protected System.Web.UI.WebControls.Repeater rplist;
        protected string JsStr = "";
        protected int k = 1;
        private DBDOF_SqLite dbd;
        private DBQUERYF_SqLite dbq;
        protected string PgEm;
        protected string PgNo;
        /// <summary>
        /// Rows per page passed to QueryByPage; PGSize is the number given to global.LinkHtml when
        /// the pager is built.
        /// </summary>
        private int PSize = 30;
        private int Pindex = 1;
        private int PGSize = 10;
        private int Pcount;

        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckBask();
            if (!IsPostBack) { LoadInit(); return; }
            //分页代码---将前台1、2、...传过来的参数转换为INT型数据型--这段代码需要此项后写，否则数据会错误--------------
            string _linkHtmlPages = Request.Form["linkHtml"]; //linkHtml前台第多少页新闻的参数
            // When linkHtml is present it must be an integer, because int.Parse throws otherwise
            // and nothing here catches it. Button handlers run after Page_Load, so a post that
            // carries both linkHtml and a button click loads the list twice.
            if (!string.IsNullOrEmpty(_linkHtmlPages))
            {
                Pindex = int.Parse(_linkHtmlPages);  //设置当前页                  
                LoadData();//重新加载数据
            }//---------------------------------------------------------------------------------------------------------
        }
        private void LoadInit()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd) { conn.SetPassword(SQLiteHelper.dbpwd); }
                    this.kid.DataSource = SQLiteHelper.ExecuteDataView(conn, CommandType.Text, @"select * from category  order by odx desc");
                    this.kid.DataBind();
                }
                // The entry is inserted after DataBind, because binding replaces the items unless
                // AppendDataBoundItems is set and would otherwise remove it.
                kid.Items.Insert(0, new ListItem("全部", "0"));
            }
            catch (Exception ex)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex); return;
            }
        }
        private void GetChild(string _id, DataTable dt, string _split)
        {
            DataRow[] drs = dt.Select("pid=" + _id);
            foreach (DataRow dr in drs)
            {

            }
        }

        /// <summary>
        /// 分页查询数据
        /// </summary>
        private void LoadData()
        {
            try
            {
                if (dbq == null) { dbq = new DBQUERYF_SqLite(this.form1, this.GetType(), global.DataConnStr); }
                // A count saved by an earlier postback is passed into QueryByPage by reference,
                // and the returned value is stored only when it is nonzero. For example, Pindex 3
                // with a count of 12 gives PgEm "3/12".
                if (this.ViewState["pcount"] != null) { Pcount = int.Parse(this.ViewState["pcount"].ToString()); }
                if (dbq.QueryByPage(rplist, PSize, Pindex, ref Pcount) > 0)
                {
                    PgNo = global.LinkHtml(Pcount, Pindex, PGSize);
                    PgEm = string.Format("{0}/{1}", Pindex, Pcount);
                    if (Pcount != 0)
                    { this.ViewState["pcount"] = Pcount; }
                }
            }
            catch (Exception ex)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex); return;
            }
        }
        /// <summary>
        /// 搜索按扭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Button1_Click(object sender, EventArgs e)
        {
            LoadData();
        }

        protected void Button2_Click(object sender, EventArgs e)
        {
            if (dbd == null)
            { dbd = new DBDOF_SqLite(this.form1, this.GetType(), global.DataConnStr); }
            try
            {
                // Convert.ToInt64 throws on empty or non-numeric id text inside the try, so the
                // error is logged and the message is set. The list reloads in either case.
                dbd.Save("id=" + Convert.ToInt64(id.Text));
            }
            catch (Exception ex)
            {//捕获出错信息，并保存到日志文件中
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                JsStr = JsShow.GetShow("操作出错.");
            }
            LoadData();
        }

        protected void Button3_Click(object sender, EventArgs e)
        {
            if (dbd == null)
            { dbd = new DBDOF_SqLite(this.form1, this.GetType(), global.DataConnStr); }
            // The generated ID is placed in the id textbox before Insert runs. This line is
            // outside the try, so a failure in GenID is not caught here.
            id.Text = dbd.GenID(id.ID).ToString();
            try
            {
                dbd.Insert();
            }
            catch (Exception ex)
            {//捕获出错信息，并保存到日志文件中
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                JsStr = JsShow.GetShow("操作出错.");
            }
            LoadData();
        }

        protected void lbtn_mod(object sender, EventArgs e)
        {
            // Both row handlers take the record id from the LinkButton's CommandArgument. Editing
            // only reads the record and does not reload the list.
            string _id = (sender as LinkButton).CommandArgument;
            if (dbd == null)
            { dbd = new DBDOF_SqLite(this.form1, this.GetType(), global.DataConnStr); }
            try
            {
                dbd.Read("id=" + _id);
            }
            catch (Exception ex)
            {//捕获出错信息，并保存到日志文件中
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                JsStr = JsShow.GetShow("操作出错.");
            }
        }

        protected void lbtn_del(object sender, EventArgs e)
        {
            string _id = (sender as LinkButton).CommandArgument;

            using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
            {
                if (SQLiteHelper.usePwd) { conn.SetPassword(SQLiteHelper.dbpwd); }
                // The delete uses a parameter and has no try around it, so a database error
                // propagates out of this handler.
                SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "delete from flist  where id=@id", new SQLiteParameter("@id", _id));
            }
            LoadData();
        }

    }
}
