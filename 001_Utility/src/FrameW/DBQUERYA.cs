/*
 * Builds list queries for an ASP.NET page from its form controls and binds the results to a data
 * control. The table name comes from a TableAttribute on the page type. The searchable columns
 * come from the Def_Tables rows for that table, which are loaded once per instance into TblCol.
 * GetWhere turns the values of controls whose IDs match those column names into a SQL condition,
 * and GetOrder turns checked boxes under DivOrderBy into an order clause. Query runs a plain
 * select with that condition, while QueryByPage passes the condition and the order to the
 * Tbs_paging stored procedure. Both set DataSource and call DataBind by reflection, and Query,
 * QueryByPage and GenID report failures through their return value rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Utility.DB;
using Utility;

namespace Utility.FrameW
{
    public class DBQUERYA
    {
        private Type uType;
        private string TableName;
        private Page tagPage;
        /// <summary>
        /// Container searched with FindControl for the filter controls, by column name, and for the
        /// DivOrderBy panel.
        /// </summary>
        private HtmlGenericControl tagCtrl;
        /// <summary>
        /// Ex and ErrDesc are set when a call fails and are not cleared by a later success, so read
        /// them only after a false or 0 result.
        /// </summary>
        public Exception Ex;
        public string ErrDesc;
        /// <summary>
        /// Defaults to the shared SqlHelper string, and each instance may replace it before its
        /// first query.
        /// </summary>
        public string ConnectionString = SqlHelper.ConnectionString;

        /// <summary>
        /// TableName stays null when the page type has no TableAttribute, and Query then returns
        /// false.
        /// </summary>
        public DBQUERYA(HtmlGenericControl tag, Page page)
        {
            this.tagCtrl = tag;
            this.uType = page.GetType();
            this.tagPage = page;
            // Attribute.GetCustomAttribute searches inherited attributes, so the attribute may sit
            // on a base class of the page's runtime type.
            TableAttribute tblAttr = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));
            if (tblAttr != null)
            {
                TableName = tblAttr.TableName;
            }
        }

        #region QUery
        /// <summary>
        /// Cached column list for TableName, one row per searchable field with Fieldname and
        /// fieldType columns. It is filled on the first query and never reloaded for this instance.
        /// </summary>
        private DataTable TblCol;

        private void LoadTblCol(SqlConnection conn)
        {
            // A null TableName is sent as an empty string instead of a null parameter value.
            TblCol = SqlHelper.ExecuteDataTable(conn, CommandType.Text, "select * from Def_Tables where tblname=@tblname",
                new SqlParameter[] { new SqlParameter("@tblname", TableName ?? "") });
        }

        /// <summary>
        /// Returns true after binding and false after logging any exception, including a missing
        /// table name or a control without DataSource or DataBind.
        /// </summary>
        public bool Query(object ctrl)
        {
            try
            {
                if (String.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }

                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    string where = GetWhere();
                    // For example, table Orders with the condition "[Name] like '%a%' " gives
                    // "select * from  [Orders] where [Name] like '%a%' ", and an empty condition
                    // drops the where keyword.
                    string query = "select * from  [" + TableName + "]" + (where.Length > 0 ? " where " + where : "");

                    // GetProperty and GetMethod return null when the member is absent, so the call
                    // then throws and the catch block returns false.
                    ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, SqlHelper.ExecuteDataView(conn, CommandType.Text, query), null);
                    ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);
                };
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                ErrDesc = "DBQUERYA.Query读取数据出错";
                return false;
            }
        }

        /// <summary>
        /// Uses "Id" as the key column of the page's table.
        /// </summary>
        public int GenID()
        {
            return GenID(TableName, "Id");
        }

        public int GenID(string pkey)
        {
            return GenID(TableName, pkey);
        }

        public int GenID(string tblname, string pkey)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    SqlParameter[] prams = new SqlParameter[4];
                    prams[0] = new SqlParameter("@tblname", SqlDbType.NVarChar, 50);
                    prams[0].Value = tblname;
                    prams[1] = new SqlParameter("@colname", SqlDbType.NVarChar, 50);
                    prams[1].Value = pkey;
                    prams[2] = new SqlParameter("@rid", SqlDbType.Int);
                    prams[2].Direction = ParameterDirection.Output;
                    prams[3] = new SqlParameter("@retVal", SqlDbType.Int);
                    prams[3].Direction = ParameterDirection.ReturnValue;
                    SqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, "Gen_Id", prams);
                    // If the procedure leaves @rid unset, its value is DBNull, Convert.ToInt32
                    // throws, and the method returns 0.
                    return Convert.ToInt32(prams[2].Value);
                };
            }
            catch (Exception ex)
            {
                Ex = ex;
                ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }

        /// <summary>
        /// Binds page pindex of psize rows filtered by the page's own controls. pcount must be kept
        /// by the caller between calls because it is only refreshed on page 1. The method returns 1
        /// whenever no exception occurs, even when nothing was bound.
        /// </summary>
        public int QueryByPage(object ctrl, int psize, int pindex, ref int pcount)
        {
            string where = "", porder = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }

                    // A first-page call always sends 0 as @pCount and takes back the count the
                    // procedure returns. Later pages send the caller's saved count and leave it
                    // unchanged.
                    if (pindex == 1)
                    {
                        pcount = 0;
                    }

                    where = GetWhere();
                    porder = GetOrder();

                    SqlParameter[] prams = new SqlParameter[7];
                    prams[0] = new SqlParameter("@tbname", SqlDbType.NVarChar, 50);
                    prams[0].Value = TableName;
                    prams[1] = new SqlParameter("@where", SqlDbType.NVarChar, 500);
                    prams[1].Value = where;
                    prams[2] = new SqlParameter("@porder", SqlDbType.NVarChar, 500);
                    prams[2].Value = porder;
                    prams[3] = new SqlParameter("@psize", SqlDbType.Int);
                    prams[3].Value = psize;
                    prams[4] = new SqlParameter("@pindex", SqlDbType.Int);
                    prams[4].Value = pindex;
                    prams[5] = new SqlParameter("@pCount", SqlDbType.Int);
                    prams[5].Direction = ParameterDirection.InputOutput;
                    prams[5].Value = pcount;
                    prams[6] = new SqlParameter("@retVal", SqlDbType.Int);
                    prams[6].Direction = ParameterDirection.ReturnValue;
                    DataSet DS = SqlHelper.ExecuteDataSet(conn, CommandType.StoredProcedure, "Tbs_paging", prams);
                    // Success needs both a return value of 1 and at least one result table. The
                    // first table's view is bound.
                    if (prams[6].Value.Equals(1)&&DS.Tables.Count>0)
                    {
                        if (pindex == 1)
                        {
                            pcount = Convert.ToInt32(prams[5].Value);
                        }
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, DS.Tables[0].DefaultView, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);
                        return 1;
                    }
                    else
                    {
                        // Binding null clears rows left from an earlier call instead of showing
                        // stale data.
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, null, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);
                        return 1;
                    }
                    
                };
            }
            catch (Exception ex)
            {
                Ex = ex;
                ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }

        /// <summary>
        /// Same flow as the other overload, but the where and orderby texts are sent verbatim and
        /// GetWhere and GetOrder are not used. To match the other overload, pass where without the
        /// where keyword and orderby starting with "order by".
        /// </summary>
        public int QueryByPage(object ctrl, int psize, int pindex, ref int pcount,string where,string orderby)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }

                    if (pindex == 1)
                    {
                        pcount = 0;
                    }

                    SqlParameter[] prams = new SqlParameter[7];
                    prams[0] = new SqlParameter("@tbname", SqlDbType.NVarChar, 50);
                    prams[0].Value = TableName;
                    prams[1] = new SqlParameter("@where", SqlDbType.NVarChar, 500);
                    prams[1].Value = where;
                    prams[2] = new SqlParameter("@porder", SqlDbType.NVarChar, 500);
                    prams[2].Value = orderby;
                    prams[3] = new SqlParameter("@psize", SqlDbType.Int);
                    prams[3].Value = psize;
                    prams[4] = new SqlParameter("@pindex", SqlDbType.Int);
                    prams[4].Value = pindex;
                    prams[5] = new SqlParameter("@pCount", SqlDbType.Int);
                    prams[5].Direction = ParameterDirection.InputOutput;
                    prams[5].Value = pcount;
                    prams[6] = new SqlParameter("@retVal", SqlDbType.Int);
                    prams[6].Direction = ParameterDirection.ReturnValue;
                    DataSet DS = SqlHelper.ExecuteDataSet(conn, CommandType.StoredProcedure, "Tbs_paging", prams);
                    if (prams[6].Value.Equals(1) && DS.Tables.Count > 0)
                    {
                        if (pindex == 1)
                        {
                            pcount = Convert.ToInt32(prams[5].Value);
                        }
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, DS.Tables[0].DefaultView, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);
                        return 1;
                    }
                    else
                    {
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, null, null);
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);
                        return 1;
                    }

                };
            }
            catch (Exception ex)
            {
                Ex = ex;
                ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }

        /// <summary>
        /// Builds the condition by walking TblCol and reading the control whose ID equals each
        /// Fieldname. Each filter appends " ... and", and the last "and" is trimmed at the end.
        /// Controls that are absent, empty or of unhandled types add nothing.
        /// </summary>
        private string GetWhere()
        {
            string fieldname;

            Control ctrl;
            StringBuilder sb = new StringBuilder();
            
            object fvalue = null;
            string svalue;
            int ivalue;
            for (int i = 0; i < TblCol.Rows.Count; i++)
            {
                fieldname = TblCol.Rows[i]["Fieldname"].ToString();
                ctrl = tagCtrl.FindControl(fieldname);
                if (ctrl == null)
                {
                    continue;
                }

                // The match is on the exact runtime type name, so a subclass of TextBox or
                // CheckBox falls to default and adds no filter.
                switch (ctrl.GetType().Name)
                {
                    case "TextBox":
                        fvalue = ctrl.GetType().GetProperty("Text").GetValue(ctrl, null);
                        // An empty box means no filter on this column.
                        if (fvalue == null || fvalue.Equals(""))
                        {
                            continue;
                        }
                        // Single quotes are doubled because the value is placed inside a SQL
                        // string literal.
                        svalue = fvalue.ToString().Replace("'", "''");
                        switch (TblCol.Rows[i]["fieldType"].ToString())
                        {
                            case "int":
                                // Text that is not an integer is skipped instead of causing an
                                // error. For example, "5" gives " [Qty]=5 and".
                                if (!int.TryParse(svalue, out ivalue))
                                {
                                    continue;
                                }
                                sb.AppendFormat(" [{0}]={1} and", fieldname, ivalue);
                                break;
                            case "datetime":
                                // The end box is found as the column name plus "1", for example
                                // AddTime and AddTime1. A missing control or one that is not a
                                // TextBox counts as empty.
                                string end = (tagCtrl.FindControl(fieldname + "1") as TextBox)?.Text; //结束日期为空则不设上限
                                // The start text is used as typed for the lower bound. The upper
                                // bound is the end text, or the fixed far-future literal, followed
                                // by 23:59:59.
                                sb.AppendFormat(" {0} between '{1:yyyy/MM/dd 00:00:00}' and '{2:yyyy/MM/dd} 23:59:59' and",
                                     fieldname, svalue,
                                    string.IsNullOrEmpty(end) ? "9999-12-31" : end.Replace("'", "''"));
                                break;
                            default:
                                // Any other fieldType becomes a substring match, for example "ab"
                                // gives " [Title] like '%ab%' and".
                                sb.AppendFormat(" [{0}] like '%{1}%' and", fieldname, svalue);
                                break;
                        }
                        break;
                    case "RadioButton":
                        // A radio button always adds a condition, 1 when checked and 0 otherwise,
                        // even if the user never touched it.
                        sb.AppendFormat(" {0}={1} and", fieldname, (ctrl as RadioButton).Checked ? 1 : 0);
                        break;
                    case "CheckBox":
                        // A CheckBox whose ToolTip is "od" adds no condition, while any other
                        // CheckBox always filters on 1 or 0.
                        if ((ctrl as CheckBox).ToolTip == "od")
                            continue;
                        sb.AppendFormat(" {0}={1} and", fieldname, (ctrl as CheckBox).Checked ? 1 : 0);
                        break;
                    case "DropDownList":
                        // Index 0 counts as no selection. Any later item becomes a prefix match on
                        // its value.
                        if ((ctrl as DropDownList).SelectedIndex > 0)
                        {
                            sb.AppendFormat(" {0} like '{1}%' and", fieldname, (ctrl as DropDownList).SelectedValue.Replace("'", "''"));
                        }
                        break;
                    default:
                        break;
                }
            }
            // Each clause ends in " and", so removing 3 characters keeps the trailing space. For
            // example, " [A]=1 and [B]=2 and" becomes " [A]=1 and [B]=2 ". An empty builder
            // returns "".
            if (sb.Length > 3)
            {
                sb.Remove(sb.Length - 3, 3);
            }
            return sb.ToString();
            
        }

        /// <summary>
        /// Returns "" when there is no DivOrderBy control or no box in it is checked. Otherwise it
        /// returns an order clause that lists each checked CheckBox ID as descending, in the
        /// panel's child order.
        /// </summary>
        private string GetOrder()
        {
            Control ctrl = tagCtrl.FindControl("DivOrderBy");
            if (ctrl == null)
            {
                return "";
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                foreach (Control c in ctrl.Controls)
                {
                    switch (c.GetType().Name)
                    {
                        case "CheckBox":
                            // Only direct children of DivOrderBy are examined.
                            if ((c as CheckBox).Checked)
                                sb.Append(c.ID + " desc,");
                            break;
                    }
                }
                if (sb.Length > 0)
                {
                    // The last comma is cut, so checked boxes Price and Qty give "order by Price
                    // desc,Qty desc".
                    return "order by " + sb.ToString().Substring(0, sb.Length - 1);
                }
                else
                {
                    return "";
                }
            }

        }
        /// <summary>
        /// Runs the given text on a fresh connection. Unlike Query, exceptions reach the caller.
        /// </summary>
        public DataTable Select(string query)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return SqlHelper.ExecuteDataTable(conn, CommandType.Text, query);
            };
        }

        /// <summary>
        /// Returns the first column of the first row. Like Select, it does not catch exceptions.
        /// </summary>
        public object SelectScalar(string query)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return SqlHelper.ExecuteScalar(conn, CommandType.Text, query);
            };
        }
        #endregion
    }
}
