/*
 * Builds filtered SQL Server queries from the controls on a Web Forms page and binds the results
 * to a list control by reflection. The table name comes from the TableAttribute on the page type
 * given to the constructor. The Def_Tables rows for that table are loaded into TblCol on the first
 * query and reused after that. GetWhere turns each listed field's page control into a condition.
 * Query runs a plain select, while QueryByPage sends that condition and a DivOrderBy checkbox sort
 * to the Tbs_paging stored procedure. Failures are logged, described in ErrDesc and signalled by
 * the return value rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Data;
using Utility.DB;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Utility.Other;
using System.Data.SqlClient;

namespace Utility.FrameW
{
    public class DBQUERYF
    {
        private Type uType;

        /// <summary>
        /// Set only when the page type carries a TableAttribute; it stays null otherwise, and Query
        /// rejects that before touching the database.
        /// </summary>
        private string TableName;

        private HtmlForm tagPage;

        /// <summary>
        /// Defaults to SqlHelper's shared connection string, but as a public field it can be
        /// pointed elsewhere before the first query.
        /// </summary>
        public string ConnectionString = SqlHelper.ConnectionString;

        public Exception Ex;

        /// <summary>
        /// Set by a failing Query or QueryByPage and never cleared on a later success, so read it
        /// only after a false or 0 result.
        /// </summary>
        public string ErrDesc;

        /// <summary>
        /// One Def_Tables row per searchable field, read for its Fieldname and fieldType columns.
        /// Null until the first query loads it, then kept for the life of the instance.
        /// </summary>
        private DataTable TblCol;

        /// <summary>
        /// Remembers the form whose controls supply the search values and reads the table name from
        /// the page type's attribute; no database work happens here.
        /// </summary>
        public DBQUERYF(HtmlForm page, Type pageType)
        {
            this.tagPage = page;
            this.uType = pageType;

            TableAttribute tblAttr = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));

            if (tblAttr != null)
            {
                this.TableName = tblAttr.TableName;
            }
        }

        private void LoadTblCol(SqlConnection conn)
        {
            // A null TableName is passed as DBNull so the parameter can still be built.
            TblCol = SqlHelper.ExecuteDataTable(conn, CommandType.Text,
             "select * from Def_Tables where tblname=@tblname", new SqlParameter[] { new SqlParameter("@tblname", (object)this.TableName ?? DBNull.Value) });
        }

        /// <summary>
        /// Runs select * on the table with the page-derived condition and binds the view to ctrl.
        /// Returns false after logging when the table name is missing, a number field cannot be
        /// parsed, ctrl lacks DataSource or DataBind, or the database call fails.
        /// </summary>
        public bool Query(object ctrl) //无翻页查询
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new System.Exception("TableName Is Null");
                }

                using (SqlConnection myConn = new SqlConnection(ConnectionString))
                {
                    // Loaded on this connection so GetWhere has the field list; later calls reuse
                    // the cached rows even if Def_Tables changes.
                    if (TblCol == null)
                    {
                        LoadTblCol(myConn);
                    }

                    string where = GetWhere();
                    // When no control yields a condition, GetWhere returns an empty string, the
                    // where keyword is left out and every row is returned.
                    string sql = "select * from  " + TableName + (where.Length > 0 ? " where " + where : "");

                    // Any control with a settable DataSource property and a public DataBind method
                    // can be bound this way. If either member is missing, the resulting null
                    // reference lands in the catch below.
                    ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, SqlHelper.ExecuteDataView(myConn, CommandType.Text, sql), null);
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

        //MsSql版翻页查询  需要Tbs_paging存储过程
        public int QueryByPage(object ctrl, int psize, int pindex, ref int pcount)
        {
        
            // Pages through the table with Tbs_paging, using the page-derived condition and the
            // DivOrderBy sort. psize is rows per page and pindex counts from 1. Only the first
            // page fills pcount from the @pCount output; later pages leave the caller's value as
            // it was. Returns 1 whether or not rows came back, and 0 only after logging an
            // exception.
            string where = "";
            string orderby = "";
            try
            {
                using (SqlConnection myConn = new SqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(myConn);
                    }
		  
                    //因为需要外部双向排序，所以存储过程没有翻页检测，在此自行计算总页数
                    if (pindex == 1)
                    {
                        // Zeroed on the first page so the InputOutput @pCount goes in as 0 before
                        // the procedure fills it.
                        pcount = 0;
                    }

                    where = GetWhere();
                    // Returns an empty string when DivOrderBy is missing or nothing is checked,
                    // and @porder is then sent empty.
                    orderby = GetOrder();

                    SqlParameter[] prams = new SqlParameter[7];

                    prams[0] = new SqlParameter("@tbname", SqlDbType.NVarChar, 50, System.Data.ParameterDirection.Input, true, 0, 0, "@tbname", DataRowVersion.Default, TableName);
                    // @where and @porder are declared with a 500-character size, so a longer
                    // condition built from many filled fields is truncated to that length when
                    // sent.
                    prams[1] = new SqlParameter("@where", SqlDbType.NVarChar, 500, System.Data.ParameterDirection.Input, false, 0, 0, "@where", DataRowVersion.Default, where);
                    prams[2] = new SqlParameter("@porder", SqlDbType.NVarChar, 500, System.Data.ParameterDirection.Input, false, 0, 0, "@porder", DataRowVersion.Default, orderby);
                    prams[3] = new SqlParameter("@psize", SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, 0, 0, "@psize", DataRowVersion.Default, psize);
                    prams[4] = new SqlParameter("@pindex", SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, 0, 0, "@pindex", DataRowVersion.Default, pindex);
                    prams[5] = new SqlParameter("@pCount", SqlDbType.Int, 4, System.Data.ParameterDirection.InputOutput, true, 0, 0, "@pCount", DataRowVersion.Default, pcount);
                    // Receives the procedure's RETURN code; rows are bound only when it equals 1.
                    prams[6] = new SqlParameter("@retVal", SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, 0, 0, "@retVal", DataRowVersion.Default, 0);

                    DataSet ds = SqlHelper.ExecuteDataSet(myConn, CommandType.StoredProcedure, "Tbs_paging", prams);
                    // Value holds a boxed int, so Equals(1) compares by value. Any other code, or
                    // a result with no tables, takes the branch that binds null.
                    if (prams[6].Value.Equals(1) && ds.Tables.Count > 0)
                    {


                        if (pindex == 1)
                        {
                            // Output values are read only after ExecuteDataSet returns. On later
                            // pages pcount keeps what the caller passed in, so callers must hold
                            // on to the first page's figure.
                            pcount = Convert.ToInt32(prams[5].Value);
                        }

                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, ds.Tables[0].DefaultView, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);

                        return 1;
                    }
                    else
                    {
                        // Binding null clears rows left from an earlier search; this still counts
                        // as success and returns 1.
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, null, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);

                        return 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a reflection miss on ctrl, is logged and reported as 0.
                // On page 1, pcount has already been reset to 0 by this point.
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                this.ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }

        //MsSql版翻页查询，条件和排序由外部传入
        public int QueryByPage(object ctrl, int psize, int pindex, ref int pcount,string where,string orderby)
        {

            // Same procedure call as the overload above, but where and orderby come from the
            // caller rather than the page. They go to Tbs_paging as given, so they should have the
            // shape GetWhere and GetOrder produce: a bare condition without where, and a sort
            // starting with order by, or empty strings.
            try
            {
                using (SqlConnection myConn = new SqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(myConn);
                    }

                    //因为需要外部双向排序，所以存储过程没有翻页检测，在此自行计算总页数
                    if (pindex == 1)
                    {
                        pcount = 0;
                    }

                    SqlParameter[] prams = new SqlParameter[7];

                    prams[0] = new SqlParameter("@tbname", SqlDbType.NVarChar, 50, System.Data.ParameterDirection.Input, true, 0, 0, "@tbname", DataRowVersion.Default, TableName);
                    prams[1] = new SqlParameter("@where", SqlDbType.NVarChar, 500, System.Data.ParameterDirection.Input, false, 0, 0, "@where", DataRowVersion.Default, where);
                    prams[2] = new SqlParameter("@porder", SqlDbType.NVarChar, 500, System.Data.ParameterDirection.Input, false, 0, 0, "@porder", DataRowVersion.Default, orderby);
                    prams[3] = new SqlParameter("@psize", SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, 0, 0, "@psize", DataRowVersion.Default, psize);
                    prams[4] = new SqlParameter("@pindex", SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, 0, 0, "@pindex", DataRowVersion.Default, pindex);
                    prams[5] = new SqlParameter("@pCount", SqlDbType.Int, 4, System.Data.ParameterDirection.InputOutput, true, 0, 0, "@pCount", DataRowVersion.Default, pcount);
                    prams[6] = new SqlParameter("@retVal", SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, 0, 0, "@retVal", DataRowVersion.Default, 0);

                    DataSet ds = SqlHelper.ExecuteDataSet(myConn, CommandType.StoredProcedure, "Tbs_paging", prams);
                    if (prams[6].Value.Equals(1) && ds.Tables.Count > 0)
                    {

                        if (pindex == 1)
                        {
                            pcount = Convert.ToInt32(prams[5].Value);
                        }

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
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                this.ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }

        /// <summary>
        /// For each Def_Tables row, finds the control whose ID equals Fieldname and adds a clause
        /// according to the control's exact type name. Fields with no control, or with a control of
        /// any other type, add nothing. Text and list values have single quotes doubled before
        /// going into quoted literals.
        /// </summary>
        private string GetWhere()
        {
            StringBuilder sb = new StringBuilder();

            string fieldname;
            object value = null;

            // Needs TblCol loaded first; it is null until a query method has called LoadTblCol.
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

                            // An empty text box means no filter on that field.
                            if(value==null || value.Equals(""))
                            {
                                continue;
                            }

                            switch(TblCol.Rows[i]["fieldType"].ToString())
                            {
                                case "int":

                                    // Parsing to long keeps the value numeric in the SQL. Text
                                    // such as 12a throws FormatException, which ends the whole
                                    // query in the caller's catch. Example: field age with text 30
                                    // appends [age]=30 and.
                                    sb.AppendFormat(" [{0}]={1} and", fieldname, long.Parse(value.ToString()));
                                    break;
                                case "datetime":
                                    string end = (tagPage.FindControl(fieldname + "1") as TextBox)?.Text; //结束日期为空则不设上限
                                    // Pairs this box with a companion box whose ID is the same
                                    // plus 1. Both values go in as typed with quotes doubled, and
                                    // the end value gets 23:59:59 appended. When the companion is
                                    // missing or blank, the code's far-future fallback becomes the
                                    // upper bound.
                                    sb.AppendFormat(" {0} between '{1:yyyy/MM/dd 00:00:00}' and '{2:yyyy/MM/dd} 23:59:59' and", fieldname, value.ToString().Replace("'", "''"), string.IsNullOrEmpty(end) ? "9999-12-31" : end.Replace("'", "''"));
                                   
                                    break;
                                default:

                                    // Any other field type becomes a contains match. Field title
                                    // with text ab appends [title] like '%ab%' and, and any % or _
                                    // typed by the user also acts as a wildcard.
                                    sb.AppendFormat(" [{0}] like '%{1}%' and", fieldname, value.ToString().Replace("'", "''"));

                                    break;
                            }


                            break;

                        case "RadioButton":
                            // A radio button always adds a filter, with unchecked meaning =0, so
                            // its field is never left unfiltered.
                            sb.AppendFormat(" {0}={1} and", fieldname,
                                (ctrl as RadioButton).Checked ? 1 : 0);

                            break;

                        case "CheckBox":
                            // A checkbox whose ToolTip is od is skipped, so a page can show the
                            // box without filtering on it. Otherwise checked maps to 1 and
                            // unchecked to 0.
                            if ((ctrl as CheckBox).ToolTip == "od")
                            {
                                continue;
                            }

                            sb.AppendFormat(" {0}={1} and", fieldname,
                                    (ctrl as CheckBox).Checked ? 1 : 0);

                            break;

                        case "DropDownList":

                            // Index 0 counts as no selection, so the first list item never
                            // filters. A selected value v becomes a starts-with match, like 'v%'.
                            if ((ctrl as DropDownList).SelectedIndex > 0)
                            {
                                sb.AppendFormat(" {0} like '{1}%' and", fieldname, (ctrl as DropDownList).SelectedValue.Replace("'", "''"));
                            }

                            break;

                    }


                }
            }

            // Every clause ends in ' and', so cutting the last three characters drops the final
            // and and leaves a trailing space. With no clauses the builder stays empty and nothing
            // is removed.
            if (sb.Length > 3)
            {
                sb.Remove(sb.Length - 3, 3);
            }

            return sb.ToString();

        }

        /// <summary>
        /// Builds a descending sort from checked checkboxes, using each checkbox ID as the column
        /// name. Checked boxes price and qty give order by price desc,qty desc. Returns an empty
        /// string when DivOrderBy is absent or nothing is checked.
        /// </summary>
        private string GetOrder()
        {

            Control ctrl= tagPage.FindControl("DivOrderBy");
             if(ctrl == null)
                return "";

            StringBuilder sb = new StringBuilder();

            // Only the immediate Controls collection is walked, so checkboxes nested deeper inside
            // DivOrderBy are ignored.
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
                return "order by " + sb.ToString().Substring(0,sb.Length-1);
            }

            return "";

        }

        /// <summary>
        /// Runs the caller's SQL text unchanged on a new connection, which is disposed after the
        /// filled table is returned.
        /// </summary>
        public DataTable Select(string query)
        {
            using (SqlConnection myConn = new SqlConnection(ConnectionString))
            {
                return SqlHelper.ExecuteDataTable(myConn, CommandType.Text, query);
            }
        }

        /// <summary>
        /// Returns the first column of the first row from the caller's SQL, with the same per-call
        /// connection as Select.
        /// </summary>
        public object SelectScalar(string query)
        {
            using (SqlConnection myConn = new SqlConnection(ConnectionString))
            {
                return SqlHelper.ExecuteScalar(myConn, CommandType.Text, query);
            }
        }


      
    }

   

   

   


}
