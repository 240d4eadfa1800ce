/*
 * Admin form that edits or adds one row of the flist table, bound to form1's controls by
 * DBDOF_SqLite through the table name in TableAttribute. The numeric id query value picks the row,
 * and d=a switches to add mode. The first GET fills the category list and, except in add mode,
 * reads the row into the controls. Button1 then inserts a new row or saves the existing one.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Utility;
using Utility.Other;
using Utility.DB;
using Utility.FrameW;
using System.Data;
using System.Data.SQLite;

namespace FlashV4.Bask
{
    /// <summary>
    /// 后台文件管理.
    /// </summary>
    [TableAttribute("flist")]
    public partial class FlistADM : System.Web.UI.Page
    {
        #region
        private string qid = "";
        DBDOF_SqLite dbd;
        protected string JsStr = "";
        #endregion
        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckBask();
            long qidValue;
            // Only a value that parses as a long is kept, re-formatted by ToString; a missing or
            // non-numeric id leaves qid empty.
            this.qid = long.TryParse(Request.QueryString["id"], out qidValue) ? qidValue.ToString() : "";
            if (!IsPostBack)
            {
                LoadInit();
                LoadData();
            }
        }
        /// <summary>
        /// 加载单个页面.
        /// </summary>
        private void LoadInit()
        {
            using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
            {
                if (SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                // Categories are listed with the highest odx first. The DataView already holds the
                // rows, so DataBind can run after the connection closes.
                kid.DataSource = SQLiteHelper.ExecuteDataView(conn, CommandType.Text, "select * from category order by odx desc");
            }
            kid.DataBind();
            // The placeholder is inserted after binding, so it sits at index 0 with value 0 and
            // the real categories start at index 1.
            this.kid.Items.Insert(0, new ListItem("全部类别", "0"));
        }
        /// <summary>
        /// 初始化read 读出当前所有值.
        /// </summary>
        private void LoadData()
        {
            // In add mode nothing is read, leaving the controls as the markup defines them.
            if (Request.QueryString["d"] == "a") { return; }
            if (dbd == null)
                dbd = new DBDOF_SqLite(this.form1, this.GetType(),global.DataConnStr);
            try
            {
                dbd.Read("id=" + this.qid);
            }
            catch (Exception e)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(e);
                JsStr = JsShow.GetShow("读取数据错误.");
            }

        }
        /// <summary>
        /// 根据页面值更新或添加.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Button1_Click(object sender, EventArgs e)
        {
            // A new page object serves each request, so dbd is null here on every postback and is
            // built again over form1.
            if (dbd == null)
                dbd = new DBDOF_SqLite(this.form1, this.GetType(),global.DataConnStr);
            try
            {
                if (Request.QueryString["d"] == "a")
                {
                    //检验-1
                    if (this.kid.SelectedIndex < 1)
                    {
                        // Index 0 is the placeholder, so a row is never stored under category 0;
                        // it falls back to the first listed category. With no categories the list
                        // has only one item, the assignment throws, and the catch reports 操作出错.
                        this.kid.SelectedIndex = 1;
                    }
                    // dbd was built over form1 and Insert takes no values, so the generated id is
                    // placed in the id box first.
                    this.id.Text = dbd.GenID(this.id.ID).ToString();
                    dbd.Insert(); //默认填充完成.
                }
                else
                {
                    //检验-1
                    if (this.kid.SelectedIndex < 1)
                    {
                        this.kid.SelectedIndex = 1;
                    }
                    // Only the save path stamps dtime with the current time in yyyy-MM-dd HH:mm:ss
                    // form; an insert keeps whatever the box holds.
                    this.dtime.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    dbd.Save("id=" + this.qid);
                }
                JsStr = JsShow.GetShow("操作完成.");
            }
            catch (Exception ec)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ec);
                JsStr = JsShow.GetShow("操作出错.");
            }
        }
    }
}
