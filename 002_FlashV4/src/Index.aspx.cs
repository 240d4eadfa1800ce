/*
 * Builds the home page from two SQLite databases: the site title from one and thirty repeater
 * lists of flist rows from the other. On the first request LoadData calls global.GetMappInfo,
 * copies the session value mapp, replaces the $title placeholder in the page title, then gives
 * every repeater a DataView before binding them all together. Nine lists show the five newest rows
 * by dtime, while the other twenty-one each read a window of rows starting at its own random
 * offset. Any exception is logged and leaves the page without bound data.
 */
using System;
using System.IO.Compression;
using System.Data;
using System.Data.SQLite;
using System.Reflection.Emit;
using System.Web;
using System.Web.UI;
using System.Security;
using System.Security.Cryptography;


namespace FlashV4
{
    public class Index : System.Web.UI.Page
    {
        /// <summary>
        /// In the b, c and d groups each single-digit repeater gets the five newest rows with url1,
        /// and its two-digit partner gets 45 random rows of id and name only.
        /// </summary>
        protected System.Web.UI.WebControls.Repeater rpl1;
        protected System.Web.UI.WebControls.Repeater rpl2;
        protected System.Web.UI.WebControls.Repeater rpl3;
        protected System.Web.UI.WebControls.Repeater rpb1;
        protected System.Web.UI.WebControls.Repeater rpb11;
        protected System.Web.UI.WebControls.Repeater rpb2;
        protected System.Web.UI.WebControls.Repeater rpb21;
        protected System.Web.UI.WebControls.Repeater rpb3;
        protected System.Web.UI.WebControls.Repeater rpb31;
        protected System.Web.UI.WebControls.Repeater rpc1;
        protected System.Web.UI.WebControls.Repeater rpc11;
        protected System.Web.UI.WebControls.Repeater rpc2;
        protected System.Web.UI.WebControls.Repeater rpc21;
        protected System.Web.UI.WebControls.Repeater rpc3;
        protected System.Web.UI.WebControls.Repeater rpc31;
        protected System.Web.UI.WebControls.Repeater rpd1;
        protected System.Web.UI.WebControls.Repeater rpd11;
        protected System.Web.UI.WebControls.Repeater rpd2;
        protected System.Web.UI.WebControls.Repeater rpd21;
        protected System.Web.UI.WebControls.Repeater rpd3;
        protected System.Web.UI.WebControls.Repeater rpd31;
        protected System.Web.UI.WebControls.Repeater rphot;
        protected System.Web.UI.WebControls.Repeater rphot1;
        protected System.Web.UI.WebControls.Repeater rpr1;
        protected System.Web.UI.WebControls.Repeater rpr2;
        protected System.Web.UI.WebControls.Repeater rpr3;
        protected System.Web.UI.WebControls.Repeater rprn;
        protected System.Web.UI.WebControls.Repeater rpj1;
        protected System.Web.UI.WebControls.Repeater rpj2;
        protected System.Web.UI.WebControls.Repeater rpj3;
        /// <summary>
        /// Copy of Session["mapp"] taken during LoadData; it stays empty if LoadData fails before
        /// reading the session.
        /// </summary>
        protected string mapp = "";

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Data is loaded only on the first request, so postbacks do not query either database
            // again.
            if (!IsPostBack) LoadData();
        }

        //加载数据
        private void LoadData()
        {
            try
            {
                // GetMappInfo runs before the session read below; if Session["mapp"] is missing,
                // ToString throws, the catch logs it and no repeater is bound.
                global.GetMappInfo();
                mapp = Session["mapp"].ToString();
                using (SQLiteConnection cn = new SQLiteConnection(global.DBConnStr))
                {
                    // The password has to be set on the connection before the helper uses it, and
                    // it is applied only when SQLiteHelper.usePwd is on.
                    if (Utility.DB.SQLiteHelper.usePwd) cn.SetPassword(Utility.DB.SQLiteHelper.dbpwd);
                    // Takes the title from the first site_info row and puts it in place of the
                    // literal $title in the page title; a null result makes ToString throw into
                    // the catch below.
                    Title = Title.Replace("$title", Utility.DB.SQLiteHelper.ExecuteScalar(cn, System.Data.CommandType.Text, "select title from site_info limit 1").ToString());
                }
                // Second database, which holds flist, opened under the same password rule as the
                // first.
                using (SQLiteConnection cn = new SQLiteConnection(global.DataConnStr))
                {
                    if (Utility.DB.SQLiteHelper.usePwd) cn.SetPassword(Utility.DB.SQLiteHelper.dbpwd);
                    //continue set data
                    int maxOffset = Convert.ToInt32(Utility.DB.SQLiteHelper.ExecuteScalar(cn, System.Data.CommandType.Text, "select count(*)-100  from flist"));
                    // maxOffset is the row count minus 100, raised to at least 100 so
                    // Random.Next(100, maxOffset) always gets a valid range. With 1,000 rows it is
                    // 900, so offsets fall in 100..899 and a 45-row window starting at 899 still
                    // ends within the first 944 rows. With 150 rows it is 50, clamped to 100, and
                    // Next(100, 100) returns 100, so each random list starts at row 100 and gets
                    // at most 50 rows; below 100 rows these lists come back empty.
                    if (maxOffset < 100) maxOffset = 100;
                    // One Random instance serves every query, so each list draws its own offset;
                    // the offsets are independent, so two lists can overlap or repeat rows.
                    Random random = new Random();
                    // In SQLite "limit a, b" skips a rows and returns up to b; with no order by,
                    // the rows found at a given offset are whatever order SQLite scans them in.
                    rpl1.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist limit " + random.Next(100, maxOffset) + ", 10");
                    rpl2.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist limit " + random.Next(100, maxOffset) + ", 10");
                    rpl3.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist limit " + random.Next(100, maxOffset) + ", 10");
                    // The newest five rows by dtime; the same query repeats for rpb2, rpb3 and the
                    // c and d groups, so those nine lists show the same rows unless the table
                    // changes between queries.
                    rpb1.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist  order by dtime desc limit 5");
                    rpb11.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name from flist  limit " + random.Next(100, maxOffset) + ", 45");
                    rpb2.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist  order by dtime desc limit 5");
                    rpb21.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist  limit " + random.Next(100, maxOffset) + ", 45");
                    rpb3.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist  order by dtime desc limit 5");
                    rpb31.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist  limit " + random.Next(100, maxOffset) + ", 45");
                    rpc1.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist  order by dtime desc limit 5");
                    rpc11.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist limit " + random.Next(100, maxOffset) + ", 45");
                    rpc2.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist  order by dtime desc limit 5");
                    rpc21.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist limit " + random.Next(100, maxOffset) + ", 45");
                    rpc3.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist  order by dtime desc limit 5");
                    rpc31.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist limit " + random.Next(100, maxOffset) + ", 45");
                    rpd1.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist  order by dtime desc limit 5");
                    rpd11.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist limit " + random.Next(100, maxOffset) + ", 45");
                    rpd2.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist  order by dtime desc limit 5");
                    rpd21.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select  id,name  from flist limit " + random.Next(100, maxOffset) + ", 45");
                    rpd3.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select  id,name,url1  from flist  order by dtime desc limit 5");
                    rpd31.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select  id,name  from flist limit " + random.Next(100, maxOffset) + ", 45");
                    // The remaining lists differ only in window size (6, 14, 9, 45, 6, 10, 8, 6)
                    // and, for rpj3, in also returning url1.
                    rphot.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist  limit " + random.Next(100, maxOffset) + ", 6");
                    rphot1.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select  id,name  from flist limit " + random.Next(100, maxOffset) + ", 14");
                    rpr1.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist limit " + random.Next(100, maxOffset) + ", 9");
                    rpr2.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select  id,name  from flist limit " + random.Next(100, maxOffset) + ", 45");
                    rpr3.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist limit " + random.Next(100, maxOffset) + ", 6");
                    rprn.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist limit " + random.Next(100, maxOffset) + ", 10");
                    rpj1.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist limit " + random.Next(100, maxOffset) + ", 8");
                    rpj2.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name  from flist limit " + random.Next(100, maxOffset) + ", 6");
                    rpj3.DataSource = Utility.DB.SQLiteHelper.ExecuteDataView(cn, System.Data.CommandType.Text, "select id,name,url1  from flist limit " + random.Next(100, maxOffset) + ", 6");
                }
                //共同数据邦定
                rpl1.DataBind(); rpl2.DataBind(); rpl3.DataBind();
                // As with rpl1 to rpl3 above, binding runs after the flist connection has been
                // disposed, which works because each DataView already holds its rows in memory.
                rpb1.DataBind(); rpb11.DataBind(); rpb2.DataBind(); rpb21.DataBind(); rpb3.DataBind(); rpb31.DataBind();
                rpc1.DataBind(); rpc11.DataBind(); rpc2.DataBind(); rpc21.DataBind(); rpc3.DataBind(); rpc31.DataBind();
                rpd1.DataBind(); rpd11.DataBind(); rpd2.DataBind(); rpd21.DataBind(); rpd3.DataBind(); rpd31.DataBind();
                rphot.DataBind(); rphot1.DataBind();
                rpr1.DataBind(); rpr2.DataBind(); rpr3.DataBind();
                rprn.DataBind();
                // Binding waits until every query has succeeded, so an exception in any query
                // leaves all thirty repeaters unbound instead of partly filled.
                rpj1.DataBind(); rpj2.DataBind(); rpj3.DataBind();
            }
            catch (System.Exception ex)
            { Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex); }
        }

    }
}
