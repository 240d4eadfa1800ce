/*
 * Admin page that runs global.CheckBask and then, on the first request, counts the rows of the
 * flist table and keeps the result as text in rows.
 */
#region "引用"
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SQLite;
using static Utility.ErrorHandler;
using Utility.DB;
#endregion
namespace FlashV4.Bask
{
    public partial class Updates : System.Web.UI.Page
    {
        protected string JsStr = "";
        protected string rows = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckBask();
            if (!IsPostBack)
            {
                LoadData();
            }
        }
        #region 信息
        /// <summary>
        /// 当前信息
        /// </summary>
        private void LoadData()
        {
            using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
            {
                // When SQLiteHelper.usePwd is on, the password is set on the connection before any
                // query runs.
                if (SQLiteHelper.usePwd)
                    conn.SetPassword(SQLiteHelper.dbpwd);

                // count(*) returns a single value, so the scalar goes straight to a string such as
                // "125".
                rows = (SQLiteHelper.ExecuteScalar(conn,CommandType.Text,"select count(*) from flist")).ToString();
            }
        }
        #endregion
    }
}
