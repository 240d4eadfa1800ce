/*
 * OleDb counterpart of the SqlClient page query helper. It reads the table name from the page
 * type's TableAttribute and loads that table's Def_Tables rows once per instance. It then turns
 * matching page controls into a where clause and DivOrderBy checkboxes into a sort. Paging uses
 * nested top queries that skip the ids of earlier pages, with the page count computed here from a
 * count on page 1. Results are bound to the caller's control by reflection; QueryByPage keeps
 * failures in Ex and ErrDesc, while Query logs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using Utility.DB;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Utility.Other;
using System.Data;
using System.Data.OleDb;

namespace Utility.FrameW
{
    public class DBQUERYF_Ole
    {
        private Type uType;

        private string TableName;

        private HtmlForm tagPage;

        /// <summary>
        /// Defaults to OleHelper's shared connection string; as a public field it can be changed
        /// before the first query.
        /// </summary>
        public string ConnectionString = OleHelper.ConnectionString;

        /// <summary>
        /// Set only by a failing QueryByPage; Query logs its exceptions instead and leaves this
        /// untouched.
        /// </summary>
        public Exception Ex;

        public string ErrDesc;

        /// <summary>
        /// Def_Tables rows for TableName, loaded by the first query and reused after that.
        /// </summary>
        private DataTable TblCol;

        public DBQUERYF_Ole(HtmlForm page, Type pageType)
        {
            this.tagPage = page;
            this.uType = pageType;

            TableAttribute tblAttr = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));

            if (tblAttr != null)
            {
                this.TableName = tblAttr.TableName;
            }
        }

        private void LoadTblCol(OleDbConnection conn)
        {
            // OleDb binds parameters by position to the ? marker, so the name given here plays no
            // part in matching.
            TblCol = OleHelper.ExecuteDataTable(conn, CommandType.Text,
             "select * from Def_Tables where tblname=?", new OleDbParameter[] { new OleDbParameter("@tblname", (object)this.TableName ?? DBNull.Value) });
        }

        /// <summary>
        /// Same flow as the SqlClient Query: select * with the page condition, bound to ctrl,
        /// returning false after logging on any failure.
        /// </summary>
        public bool Query(object ctrl) //无翻页查询
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new System.Exception("TableName Is Null");
                }

                using (OleDbConnection myConn = new OleDbConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(myConn);
                    }

                    string where = GetWhere();
                    string sql = "select * from  " + TableName + (where.Length > 0 ? " where " + where : "");

                    ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, OleHelper.ExecuteDataView(myConn, CommandType.Text, sql), null);
                    ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);

                this.ErrDesc = "DBQUERYA.Query读取数据出错";

                return false;
            }
        }

        //Ole版翻页查询，条件和排序取自页面
        public int QueryByPage(object ctrl, int psize, int pindex, ref int pcount)
        {
            // Pages with plain SQL, taking the condition from the page and the sort from GetOrder.
            // The table needs an id column, which serves the count, the default filter and the
            // page skip. On page 1, pcount becomes the page count; later pages leave it as passed.
            // Returns 1 after binding, even with no rows, and 0 with Ex set on failure.
            string where = "";
            string orderby = "";

            try
            {
                using (OleDbConnection myConn = new OleDbConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(myConn);
                    }

                    if (pindex == 1)
                    {
                        pcount = 0;
                    }

                    where = GetWhere();
                    orderby = GetOrder();

                    // With no page filter, a dummy id>0 condition keeps the where keyword valid in
                    // the count, the outer query and the subquery.
                    if (string.IsNullOrEmpty(where))
                    {
                        where = "id>0";
                    }

                    if (pindex == 1)
                    {
                        // Counts matching rows and rounds up: 23 rows at psize 10 give 2 full
                        // pages plus 1 for the remainder, so pcount is 3. A psize of 0 throws
                        // DivideByZeroException, and the method returns 0.
                        int total = Convert.ToInt32(OleHelper.ExecuteScalar(myConn, CommandType.Text, "select count(id) from " + TableName + " where " + where));

                        pcount = total / psize;
                        if (total % psize > 0)
                        {
                            pcount += 1;
                        }
                    }

                    // Takes the first psize rows of the sorted set after removing the ids that the
                    // subquery picks for earlier pages with the same where and order. For pindex 3
                    // and psize 10 it drops the first 20 ids and returns rows 21 to 30. Page 1 has
                    // no subquery.
                    string pageSql = "select top " + psize + " * from " + TableName + " where " + where + (pindex > 1 ? " and id not in (select top " + ((pindex - 1) * psize)
                                     + " id from " + TableName + " where " + where + " " + orderby + ")" : "") + " " + orderby;

                    DataSet ds = OleHelper.ExecuteDataSet(myConn, CommandType.Text, pageSql);

                    // Rows are bound whenever a table comes back, even an empty one; the null
                    // branch covers a result with no tables.
                    if (ds.Tables.Count > 0)
                    {
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, ds.Tables[0].DefaultView, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);

                        return 1;
                    }
                    else
                    {
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, null, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);

                        return 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike Query, the exception is kept in Ex and not logged.
                this.Ex = ex;
                this.ErrDesc = "DBQUERYA_MySql.QueryByPage读取数据出错";
                return 0;
            }
        }

        //Ole版翻页查询，条件和排序由外部传入
        public int QueryByPage(object ctrl, int psize, int pindex, ref int pcount, string where, string orderby)
        {

            // Same paging as above, but with the caller's condition and sort used as given. where
            // must be non-empty because it always follows the where keyword. orderby includes its
            // own order by keyword and should end in a unique key such as id, so the top-based
            // skip pages correctly.
            try
            {
                using (OleDbConnection myConn = new OleDbConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(myConn);
                    }

                    if (pindex == 1)
                    {
                        pcount = 0;
                    }

                    if (pindex == 1)
                    {
                        int icount = Convert.ToInt32(OleHelper.ExecuteScalar(myConn, CommandType.Text, "select count(id) from " + TableName + " where " + where));

                        pcount = icount / psize;
                        if (icount % psize > 0)
                        {
                            pcount += 1;
                        }

                    }

                    // The outer condition is wrapped in parentheses so that an or inside the
                    // caller's where cannot swallow the appended and id not in clause.
                    string wsql = "select top " + psize + " * from " + TableName + " where (" + where + ")" + (pindex > 1 ? " and id not in (select top " + ((pindex - 1) * psize)
                                  + " id from " + TableName + " where " + where + " " + orderby + ")" : "") + " " + orderby;

                    DataSet ds = OleHelper.ExecuteDataSet(myConn, CommandType.Text, wsql);

                    if (ds.Tables.Count > 0)
                    {

                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, ds.Tables[0].DefaultView, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);

                        return 1;
                    }
                    else
                    {
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, null, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);

                        return 1;
                    }

                }
            }
            catch (Exception ex)
            {
                this.Ex = ex;
                this.ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }

        /// <summary>
        /// Same clause building as the SqlClient GetWhere: one clause per Def_Tables field whose
        /// page control is found, joined with and, and empty when nothing applies.
        /// </summary>
        private string GetWhere()
        {
            StringBuilder sb = new StringBuilder();

            string fieldname;
            object value = null;

            for (int i = 0; i < TblCol.Rows.Count; i++)
            {
                fieldname = TblCol.Rows[i]["Fieldname"].ToString();

                Control ctrl = tagPage.FindControl(fieldname);

                if (ctrl != null)
                {
                    switch (ctrl.GetType().Name)
                    {
                        case "TextBox":
                        
                            value = ctrl.GetType().GetProperty("Text").GetValue(ctrl,null);

                            if(value==null || value.Equals(""))
                            {
                                continue;
                            }

                            switch(TblCol.Rows[i]["fieldType"].ToString())
                            {
                                case "int":

                                    sb.AppendFormat(" [{0}]={1} and", fieldname, long.Parse(value.ToString()));
                                    break;
                                case "datetime":
                                    // The companion end box has this field's ID plus 1; when it is
                                    // missing or blank, the far-future fallback is the upper
                                    // bound.
                                    string end = (tagPage.FindControl(fieldname + "1") as TextBox)?.Text; //结束日期为空则不设上限
                                    sb.AppendFormat(" {0} between '{1:yyyy/MM/dd 00:00:00}' and '{2:yyyy/MM/dd} 23:59:59' and", fieldname, value.ToString().Replace("'", "''"), string.IsNullOrEmpty(end) ? "9999-12-31" : end.Replace("'", "''"));
                                   
                                    break;
                                default:

                                    sb.AppendFormat(" [{0}] like '%{1}%' and", fieldname, value.ToString().Replace("'", "''"));

                                    break;
                            }


                            break;

                        case "RadioButton":
                            sb.AppendFormat(" {0}={1} and", fieldname,
                                (ctrl as RadioButton).Checked ? 1 : 0);

                            break;

                        case "CheckBox":
                            if ((ctrl as CheckBox).ToolTip == "od")
                            {
                                continue;
                            }

                            sb.AppendFormat(" {0}={1} and", fieldname,
                                    (ctrl as CheckBox).Checked ? 1 : 0);

                            break;

                        case "DropDownList":

                            if ((ctrl as DropDownList).SelectedIndex > 0)
                            {
                                sb.AppendFormat(" {0} like '{1}%' and", fieldname, (ctrl as DropDownList).SelectedValue.Replace("'", "''"));
                            }

                            break;

                    }


                }
            }

            if (sb.Length > 3)
            {
                sb.Remove(sb.Length - 3, 3);
            }

            return sb.ToString();

        }

        /// <summary>
        /// Unlike the SqlClient version, this always returns a sort. Checked DivOrderBy checkboxes
        /// add ID desc entries and id desc closes the list, so checking price gives order by price
        /// desc,id desc. With no DivOrderBy, or nothing checked, the sort is order by id desc
        /// alone.
        /// </summary>
        private string GetOrder()
        {

            Control ctrl= tagPage.FindControl("DivOrderBy");
             if(ctrl == null)
                return "order by id desc";

            StringBuilder sb = new StringBuilder();

            foreach (Control c in ctrl.Controls)
            {
                switch (c.GetType().Name)
                {
                    case "CheckBox":

                        if ((c as CheckBox).Checked)
                        {
                            sb.Append(c.ID + " desc,");
                        }

                        break;

                }

            }

          
            if (sb.Length>0)
            {
                return "order by " + sb + "id desc"; //以id收尾使排序唯一，否则top会带出并列的行
            }

            return "order by id desc";

        }

        /// <summary>
        /// Runs the caller's SQL unchanged on a fresh connection; SelectScalar does the same and
        /// returns the first column of the first row.
        /// </summary>
        public DataTable Select(string query)
        {
            using (OleDbConnection myConn = new OleDbConnection(ConnectionString))
            {
                return OleHelper.ExecuteDataTable(myConn, CommandType.Text, query);
            }
        }

        public object SelectScalar(string query)
        {
            using (OleDbConnection myConn = new OleDbConnection(ConnectionString))
            {
                return OleHelper.ExecuteScalar(myConn, CommandType.Text, query);
            }
        }



    }

}
