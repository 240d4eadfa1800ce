/*
 * Runs searches against one MySQL table, chosen by the TableAttribute on the type given to the
 * constructor, and binds the rows to a data control. Query and the first QueryByPage load the
 * table's field list from Def_Tables once. GetWhere then walks those fields, finds a form control
 * with the same ID and turns its value into a parameterized clause, filling WhereParams.
 * GetWhereParams converts that list into MySqlParameter arrays, so it must run after GetWhere.
 * GetOrder reads sort checkboxes, and the paging methods report the page count through a ref
 * argument; failures are logged, set ErrDesc and return false or 0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Data.SqlClient;
using System.Data;
using Utility.DB;
using MySql.Data.MySqlClient;
using static Utility.ErrorHandler;

namespace Utility.FrameW
{
    /// <summary>
    /// Instance state such as TblCol, WhereParams and ErrDesc carries over between calls, so one
    /// instance serves one table on one form, and calls on it must not overlap between GetWhere and
    /// GetWhereParams.
    /// </summary>
    public class DBQUERYF_MySql
    {
        /// <summary>
        /// 要操作数据的类型
        /// </summary>
        Type uType;
        /// <summary>
        /// 要操作的数据表
        /// </summary>
        string TableName;
        /// <summary>
        /// 控件所在窗体
        /// </summary>
        HtmlForm tagPage;
        /// <summary>
        /// 异常信息
        /// </summary>
        public Exception Ex;
        /// <summary>
        /// 错误描述
        /// </summary>
        public string ErrDesc;
        /// <summary>
        /// 数据库连接
        /// </summary>
       public string ConnectionString = MyHelper.ConnectionString;
        /// <summary>
        /// 当前数据库的结构
        /// </summary>
        DataTable TblCol;
        /// <summary>
        /// 查询条件的参数
        /// </summary>
        List<KeyValuePair<string, object>> WhereParams = new List<KeyValuePair<string, object>>();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="page">查询所在的页面</param>
        /// <param name="pageType">要查询对象的类型</param>
        public DBQUERYF_MySql(HtmlForm page, Type pageType)
        {
            tagPage = page;
            uType = pageType;
            // Without a TableAttribute on the type, TableName stays null and Query throws into its
            // own catch, logs and returns false.
            TableAttribute tbattr = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));
            if (tbattr != null)
            {
                TableName = tbattr.TableName;
            }
        }
        private void LoadTblCol(MySqlConnection conn)
        {
            // Each returned row describes one field and is read later through its Fieldname and
            // fieldType columns; the table name goes in as a parameter here rather than into the
            // SQL text.
            TblCol = MyHelper.ExecuteDataTable(conn, CommandType.Text, "select * from Def_Tables where tblname=@tblname", new MySqlParameter("@tblname", TableName));
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public bool Query(Object ctrl)
        {
            try
            {
                // Checked before any connection is made, so a type without a table name fails
                // straight into the catch below.
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    // The field list is cached on the instance, so only the first query of an
                    // instance reads Def_Tables, sharing that query's connection.
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    // GetWhere also refills WhereParams, so it must run before GetWhereParams
                    // supplies the command's parameters; no order by is added, so Query returns
                    // rows unordered.
                    string where = GetWhere();
                    //绑定数据
                    ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, MyHelper.ExecuteDataView(conn,CommandType.Text, "select * from  " + TableName + (where.Length > 0 ? " where " + where : ""), GetWhereParams()),null);
                    // Reflection lets ctrl be any object with a DataSource property and a
                    // parameterless DataBind method; if either is missing, GetProperty or
                    // GetMethod returns null and the resulting NullReferenceException lands in the
                    // catch.
                    ctrl.GetType().GetMethod("DataBind").Invoke(ctrl,null);
                }
                return true;
            }
            catch (Exception exp)
            {
                // The exception goes to the log instead of the caller, who only sees false and the
                // ErrDesc text.
                ErrorHandler.ErrTarget.SaveExceptionToLog(exp);
                ErrDesc = "DBQUERYA.Query读取数据出错";
                return false;
            }
        }
        /// <summary>
        /// 分页读取操作
        /// </summary>
        /// <param name="ctrl">绑定数据的控件</param>
        /// <param name="psize">页大小</param>
        /// <param name="pindex">页码</param>
        /// <param name="pcount">页数</param>
        /// <returns></returns>
        public int QueryByPage(Object ctrl, int psize, int pindex, ref int pcount)
        {
            string where = "";
            string order = "";
            try
            {

                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    // Only the first page resets pcount and counts rows; for later pages pcount
                    // keeps the value the caller passes in, so the caller must hold on to the
                    // result of the page 1 call.
                    if (pindex == 1)
                    {
                        pcount = 0;
                    }
                    where = GetWhere();
                    order = GetOrder();
                    // An empty filter becomes id>0 so the where keyword below always has a
                    // condition; this relies on the table having a numeric id column.
                    if (string.IsNullOrEmpty(where))
                    {
                        where = "id>0";
                    }
                    //查询总页数
                    if (pindex == 1)
                    {
                        // The count uses the same filter as the data query, with its own fresh
                        // parameter array from GetWhereParams.
                        int c = Convert.ToInt32(MyHelper.ExecuteScalar(conn, CommandType.Text, "select count(id) from `" + TableName + "` where " + where, GetWhereParams()));
                        // Ceiling division: 23 rows with psize 10 gives 23 / 10 = 2, remainder 3 >
                        // 0, so pcount = 3, while 20 rows gives exactly 2. A psize of 0 throws
                        // DivideByZeroException, which the catch turns into a 0 result.
                        pcount = c / psize;
                        if (c % psize > 0)
                        {
                            pcount += 1;
                        }
                    }
                    //查询数据
                    string querySql = "select * from `" + TableName + "` where " + where + " " + order + " limit " + ((pindex - 1) * psize) + "," + psize;
                    // The limit offset is (pindex - 1) * psize rows, so pindex 3 with psize 10
                    // gives limit 20,10, the 21st to 30th rows in GetOrder's order.
                    DataSet ds = MyHelper.ExecuteDataSet(conn, CommandType.Text, querySql, GetWhereParams());
                    // When no table comes back, the control is still rebound with null so rows
                    // from an earlier search disappear; both branches count as success and return
                    // 1.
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
                // A 0 result is the only failure signal; the details are in the log and ErrDesc.
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                ErrDesc = "DBQUERYA_MySql.QueryByPage读取数据出错";
                return 0;
            }
        }
        /// <summary>
        /// 分页读取操作
        /// </summary>
        /// <param name="ctrl">绑定数据的控件</param>
        /// <param name="psize">页大小</param>
        /// <param name="pindex">页码</param>
        /// <param name="pcount">页数</param>
        /// <param name="where">查询条件</param>
        /// <param name="orderby">查询排序</param>
        /// <returns></returns>
        public int QueryByPage(Object ctrl, int psize, int pindex, ref int pcount,string where, string orderby)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    // As in the other overload, only page 1 resets and recomputes pcount, using
                    // the same ceiling division.
                    if (pindex == 1)
                    {
                        pcount = 0;
                    }

                    if (pindex == 1)
                    {
                        // The caller's where string is used as is, with no parameters and no id>0
                        // fallback, so it must be a complete, non-empty condition.
                        int c = Convert.ToInt32(MyHelper.ExecuteScalar(conn, CommandType.Text, "select count(id) from `" + TableName + "` where " + where));
                        pcount = c / psize;
                        if (c % psize > 0)
                        {
                            pcount += 1;
                        }
                    }
                    // orderby is appended directly after where with no space between, so it must
                    // begin with one, as in " order by id desc"; an empty orderby leaves the page
                    // unordered.
                    string querySql = "select * from `" + TableName + "` where " + where  + orderby + " limit " + ((pindex - 1) * psize) + "," + psize;
                    DataSet ds = MyHelper.ExecuteDataSet(conn, CommandType.Text, querySql);
                    if (ds.Tables.Count > 0)
                    {
                        //绑定数据
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, ds.Tables[0].DefaultView, null);
                        //显示数据
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);
                        return 1;
                    }
                    else
                    {
                        //绑定空数据
                        ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, null, null);
                        //显示数据
                        ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);
                        return 1;
                    }
                }
            }
            catch (Exception exp)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(exp);
                ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }


        /// <summary>
        /// 查询条件
        /// </summary>
        /// <returns></returns>
        private string GetWhere()
        {
            StringBuilder str = new StringBuilder();
            string fieldName;
            System.Web.UI.Control control;
            object value=null;
            // Clearing first keeps parameters from an earlier search out of this one. Each field
            // adds its clause and its parameters together, named after the row index fieldI, so
            // names like @w0 and @w2 never collide.
            WhereParams.Clear();
            //循环检查控件
            for (int fieldI = 0; fieldI < TblCol.Rows.Count; fieldI++)
            {
                // A field takes part only if the form has a control whose ID equals the field
                // name.
                fieldName = TblCol.Rows[fieldI]["Fieldname"].ToString();
                control = tagPage.FindControl(fieldName);
                if (control != null)
                {
                    // The branch is chosen by the exact runtime type name, so a control derived
                    // from TextBox, or any other type, adds no condition.
                    switch (control.GetType().Name)
                    {
                        case "TextBox":
                            value = control.GetType().GetProperty("Text").GetValue(control,null);
                            // A blank box means no filter on this field; continue moves to the
                            // next field, not just out of the switch.
                            if (value == null || value.Equals(""))
                            {
                                continue;
                            }
                            switch (TblCol.Rows[fieldI]["fieldType"].ToString())
                            {
                                // The field type picks the operator: int is an exact match,
                                // datetime a range, anything else a contains match. For example,
                                // ab typed for name at row 0 and 3 for age at row 2 give `name`
                                // like @w0 and `age`=@w2, with @w0 = %ab% and @w2 = 3.
                                case "int":
                                    str.AppendFormat(" `{0}`=@w{1} and", fieldName, fieldI);
                                    WhereParams.Add(new KeyValuePair<string, object>("@w" + fieldI, value));
                                    break;
                                case "datetime":
                                    // The range start comes from this box and the end from a
                                    // TextBox whose ID is the field name plus 1. The end gets
                                    // 23:59:59 appended so the whole end day falls inside the
                                    // range.
                                    str.AppendFormat(" {0} between @w{1} and @w{1}e and", fieldName, fieldI);
                                    WhereParams.Add(new KeyValuePair<string, object>("@w" + fieldI, value));
                                    string end = (tagPage.FindControl(fieldName + "1") as System.Web.UI.WebControls.TextBox)?.Text; //结束日期为空则不设上限
                                    WhereParams.Add(new KeyValuePair<string, object>("@w" + fieldI + "e", (string.IsNullOrEmpty(end) ? "9999-12-31" : end) + " 23:59:59"));
                                    break;
                                default:
                                    str.AppendFormat(" `{0}` like @w{1} and", fieldName, fieldI);
                                    WhereParams.Add(new KeyValuePair<string, object>("@w" + fieldI, "%" + value + "%"));
                                    break;
                            }

                            break;
                        // The checked state goes into the SQL as a literal 1 or 0, not as a
                        // parameter, so an unchecked radio button still filters for 0.
                        case "RadioButton":
                            //RadioButton 由于指定了GROUP名可能有多个
                            str.AppendFormat(" {0}={1} and", fieldName, ((System.Web.UI.WebControls.RadioButton)control).Checked ? 1 : 0);
                            break;
                        case "CheckBox":
                            // A CheckBox whose ToolTip is od adds nothing; any other CheckBox
                            // filters for 1 or 0 the same way as a radio button.
                            if (((System.Web.UI.WebControls.CheckBox)control).ToolTip == "od")
                            {
                                continue;
                            }
                            str.AppendFormat(" {0}={1} and", fieldName, ((System.Web.UI.WebControls.CheckBox)control).Checked ? 1 : 0);
                            break;
                        case "DropDownList":
                            // Index 0 counts as no choice. A later selection matches values that
                            // start with SelectedValue, so selecting 01 matches both 01 and 0105.
                            if (((System.Web.UI.WebControls.DropDownList)control).SelectedIndex > 0)
                            {
                                str.AppendFormat(" {0} like @w{1} and" , fieldName , fieldI);
                                WhereParams.Add(new KeyValuePair<string, object>("@w" + fieldI, ((System.Web.UI.WebControls.DropDownList)control).SelectedValue + "%"));
                            }
                            break;

                    }
                }
            }
            // Every clause ends in " and", so cutting the last three characters removes the final
            // and and leaves a trailing space; with no clauses the result is the empty string.
            if (str.Length > 3)
            {
                //去掉最后一个and
                str.Remove(str.Length - 3, 3);
            }
            return str.ToString();
             
        }
        /// <summary>
        /// 查询条件的参数
        /// </summary>
        /// <returns></returns>
        private MySqlParameter[] GetWhereParams()
        {
            // A new array is built on every call, in WhereParams order, so each command gets its
            // own parameter objects; with no filters the array is empty.
            MySqlParameter[] parms = new MySqlParameter[WhereParams.Count];
            for (int i = 0; i < WhereParams.Count; i++)
            {
                parms[i] = new MySqlParameter(WhereParams[i].Key, WhereParams[i].Value);
            }
            return parms;
        }
        /// <summary>
        /// 查询排序
        /// </summary>
        /// <returns></returns>
        private string GetOrder()
        {
            // Sort columns come from the children of a control with ID DivOrderBy; without that
            // control, rows sort by id, highest first.
            System.Web.UI.Control odDiv = tagPage.FindControl("DivOrderBy");
            if (odDiv == null)
            {
                return "order by id desc";
            }
            StringBuilder str = new StringBuilder();
            // Only direct children are scanned, and each checked CheckBox adds its own ID as a
            // descending column in child order; checked boxes price then id give order by price
            // desc,id desc.
            foreach (System.Web.UI.Control ctrl in odDiv.Controls)
            {
                switch (ctrl.GetType().Name)
                {
                    case "CheckBox":
                        if (((System.Web.UI.WebControls.CheckBox)ctrl).Checked)
                        {
                            str.Append(ctrl.ID + " desc,");
                        }
                        break;
                }
            }
            if (str.Length > 0)
            {
                // Substring drops the comma left after the last column.
                return "order by " + str.ToString().Substring(0, str.Length - 1);
            }
            else
            {
                // With nothing checked, the result is the same default as when the container is
                // missing.
                return "order by id desc";
            }
        }
        /// <summary>
        /// Runs the caller's SQL text unchanged and without parameters; the connection is disposed
        /// at the end of the using block, while the returned DataTable keeps its rows in memory.
        /// </summary>
        public DataTable Select(string query)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                return MyHelper.ExecuteDataTable(conn, CommandType.Text, query);
            }

        }
        /// <summary>
        /// Like Select, but returns whatever MyHelper.ExecuteScalar yields for the query, on a
        /// connection disposed afterwards.
        /// </summary>
        public object SelectScalar(string query)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                return MyHelper.ExecuteScalar(conn, CommandType.Text, query);
            }
        }
    }
}
