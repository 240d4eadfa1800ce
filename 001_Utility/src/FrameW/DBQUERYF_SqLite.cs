/*
 * Builds and runs filtered SELECTs against one SQLite table for a Web Forms page, then binds the
 * result to a list control by reflection. The table name comes from a TableAttribute on the given
 * type. The filterable columns come from def_tables rows for that table, loaded once per instance
 * by the first query method. GetWhere walks those rows, finds the page control whose ID equals
 * each field name, and turns its state into SQL conditions, collecting the values in whereParams
 * through AddParam. Query and the first QueryByPage build that condition just before running their
 * SELECT, so the parameters they pass are the ones just built.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Data.SQLite;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using Utility.DB;

namespace Utility.FrameW
{
    public class DBQUERYF_SqLite
    {

        #region 构造变量
        Type uType;

        /// <summary>
        /// Null when the type carries no TableAttribute; Query checks for that before building any
        /// SQL.
        /// </summary>
        string TableName;
        /// <summary>
        /// Form searched by control ID for the filter inputs and for the DivOrderBy container.
        /// </summary>
        HtmlForm tagPage;

        public string ErrDesc;

        /// <summary>
        /// Rows from def_tables describing the filterable fields, with Fieldname and fieldType
        /// columns; null until the first query method loads it, then reused for the life of the
        /// instance.
        /// </summary>
        DataTable TblCol;

        /// <summary>
        /// Taken from SQLiteHelper when the instance is created; the three-argument constructor
        /// replaces it afterwards, since field initializers run before the chained constructor
        /// body.
        /// </summary>
        string connStr = SQLiteHelper.ConnectionString;

        /// <summary>
        /// Filled by GetWhere through AddParam and read by Query and the first QueryByPage;
        /// GetWhere clears it first, so values from an earlier query never carry over.
        /// </summary>
        List<SQLiteParameter> whereParams = new List<SQLiteParameter>();

        #endregion

        #region 构造方法

        /// <param name="page">查询所在页面对象</param>
        /// <param name="pageType">表类型，通过TableAttribute属性获取 类式</param>
        public DBQUERYF_SqLite(HtmlForm page,Type pageType)
        {
            this.tagPage = page;
            this.uType = pageType;

            // GetCustomAttribute returns null when the attribute is absent, which leaves TableName
            // unset.
            TableAttribute attr = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));
            if (attr != null)
            {
                this.TableName = attr.TableName;
            }
        }
        /// <param name="page">查询所在页面对象</param>
        /// <param name="pageType">表类型，通过TableAttribute属性获取 类式</param>
       /// <param name="dbConnStr">数据库连接字符串</param>
        public DBQUERYF_SqLite(HtmlForm page, Type pageType,string dbConnStr)
            : this(page,pageType)
        {
            this.connStr = dbConnStr;
        }

        #endregion

        void LoadTblCol(System.Data.SQLite.SQLiteConnection conn)
        {
            // Reads the column descriptions for this table; the Fieldname and fieldType columns of
            // the result drive GetWhere.
            this.TblCol = SQLiteHelper.ExecuteDataTable(conn, System.Data.CommandType.Text, "select * from def_tables where tblname=@tblname", new SQLiteParameter("@tblname", this.TableName));
        }

        /// <summary>
        /// Binds every row matching the page's filter to ctrl, which may be any object with a
        /// DataSource property and a parameterless DataBind method; both are reached by reflection,
        /// so an object lacking either fails with a NullReferenceException. Returns true whenever
        /// no exception is thrown.
        /// </summary>
        public bool Query(object ctrl)
        {
            if (string.IsNullOrEmpty(this.TableName))
            {
                throw new Exception("TableName Is Null");
            }

            using (SQLiteConnection conn = new SQLiteConnection(this.connStr))
            {
                // The password is set while the connection is still closed, which
                // System.Data.SQLite requires; the same step repeats in every method here that
                // creates a connection.
                if(SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                if (this.TblCol == null)
                {
                    LoadTblCol(conn);
                }

                string where = GetWhere();
                // An empty condition leaves out the WHERE keyword, so an unfiltered page lists the
                // whole table.
                ctrl.GetType().GetProperty("DataSource").SetValue(ctrl, SQLiteHelper.ExecuteDataView(conn, CommandType.Text, "select * from  " + this.TableName + (where.Length > 0 ? " where " + where : ""), whereParams.ToArray()), null);

                ctrl.GetType().GetMethod("DataBind").Invoke(ctrl, null);
            }

            return true;
        }

        /// <summary>
        /// Binds one page of filtered, ordered rows to ctrl. pcount is recomputed only when pindex
        /// is 1 and is otherwise passed back unchanged, so callers must keep it between requests.
        /// psize must be positive, because zero makes the page-count division throw. Both binding
        /// branches return 1.
        /// </summary>
        public int QueryByPage(object ctrl,int psize, int pindex,ref int pcount)
        {
            string where = "";
            string orderby = "";

            string sql = "";

            using (SQLiteConnection conn = new SQLiteConnection(this.connStr))
            {
                if(SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                if (this.TblCol == null)
                {
                    LoadTblCol(conn);
                }

                if (pindex == 1)
                {
                    pcount = 0;
                }

                where = GetWhere();
                orderby = GetOrder();

                // Substitutes a condition that holds for every positive id, so the count and page
                // SQL, which always write WHERE, stay valid; rows whose id is zero or below are
                // then left out.
                if (string.IsNullOrEmpty(where))
                {
                    where = "id>0";
                }

                if (pindex == 1)
                {
                    int cnum = Convert.ToInt32(SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(id) from [" + this.TableName + "] where " + where, whereParams.ToArray()));
                    // Rounds up: for 23 matching rows and psize 10, 23 / 10 gives 2 and the
                    // remainder 3 adds one, so pcount is 3.
                    pcount = cnum / psize;

                    if (cnum % psize > 0)
                    {
                        pcount = pcount + 1;
                    }
                }
                // SQLite's LIMIT offset,count form: pindex 3 with psize 10 yields limit 20,10,
                // which is rows 21 to 30.
                sql = "select * from " + this.TableName + " where " + where + " " + orderby
                    + " limit " + ((pindex  - 1) * psize) + "," + psize;

                DataSet ds = SQLiteHelper.ExecuteDataSet(conn, CommandType.Text, sql, whereParams.ToArray());

                // With no result table the control is bound to null, so it shows nothing instead
                // of keeping the previous page.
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

        /// <summary>
        /// Same paging as the overload above, but the caller supplies the condition and order text
        /// verbatim and no parameters are bound. orderby is appended directly after where, so it
        /// needs its own leading space, for example " order by id desc".
        /// </summary>
        public int QueryByPage(Object ctrl,int psize, int pindex,ref int pcount,string where,string orderby)
        {      
            using (SQLiteConnection conn = new SQLiteConnection(this.connStr))
            {
                if(SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }

                if (this.TblCol == null)
                {
                    LoadTblCol(conn);
                }

                if (pindex == 1)
                {
                    pcount = 0;
                }

                if (pindex == 1)
                {
                    int cnum = Convert.ToInt32(SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(id) from [" + this.TableName + "] where " + where));
                    pcount = cnum / psize;

                    if (cnum % psize > 0)
                    {
                        pcount = pcount + 1;
                    }
                }

                string sql = "select * from [" + this.TableName + "] where " + where + orderby
                    + " limit " + ((pindex  - 1) * psize) + "," + psize;

                DataSet ds = SQLiteHelper.ExecuteDataSet(conn,CommandType.Text,sql);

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

        string AddParam(object value)
        {
            string name = "@p" + whereParams.Count;
            whereParams.Add(new SQLiteParameter(name, value));
            return name;
        }

        /// <summary>
        /// Builds the WHERE body from the filter controls; every clause ends in " and", which is
        /// trimmed at the end. An empty TextBox and a DropDownList on index 0 add nothing, and a
        /// CheckBox whose ToolTip is od is skipped because it serves ordering. A RadioButton or any
        /// other CheckBox always adds a 1 or 0 equality. Controls are matched by exact type name,
        /// so subclasses of these controls are ignored.
        /// </summary>
        string GetWhere()
        {
            string fieldname;

            Control ctrl;

            StringBuilder sb = new StringBuilder();

            object value = null;

            whereParams.Clear();

            for (int i = 0; i < this.TblCol.Rows.Count; i++)
            {
                fieldname = this.TblCol.Rows[i]["Fieldname"].ToString();

                // A column is filterable only when the form holds a control whose ID equals the
                // field name.
                ctrl = this.tagPage.FindControl(fieldname);

                if (ctrl != null)
                {
                    switch (ctrl.GetType().Name)
                    {
                        case "TextBox":
                            value = ctrl.GetType().GetProperty("Text").GetValue(ctrl, null);

                            if (value == null || value.Equals(""))
                            {
                                break;
                            }

                            switch (this.TblCol.Rows[i]["fieldType"].ToString())
                            {
                                case "int":
                                    // Square brackets quote the column name so reserved words work
                                    // as field names.
                                    sb.AppendFormat(" [{0}]={1} and", fieldname, AddParam(value)); //[]保留关键字
                                    break;
                                case "datetime":
                                    // The end of the range comes from a second TextBox whose ID is
                                    // the field name plus 1; the ?. operator yields null when that
                                    // control is missing or is not a TextBox.
                                    string end = (this.tagPage.FindControl(fieldname + "1") as TextBox)?.Text; //结束日期为空则不设上限
                                    // The end value gets 23:59:59 appended so that the whole end
                                    // day is included; when no end is entered, a fixed distant
                                    // date stands in as the upper bound.
                                    sb.AppendFormat(" {0} between {1} and {2} and", fieldname, AddParam(value), AddParam((string.IsNullOrEmpty(end) ? "9999-12-31" : end) + " 23:59:59"));
                                    break;
                                default:
                                    // Wraps the text in % so it matches anywhere in the column
                                    // value.
                                    sb.AppendFormat(" [{0}] like {1} and", fieldname, AddParam("%" + value + "%"));
                                    break;
                            }

                            break;
                        case "RadioButton":
                            sb.AppendFormat(" {0}={1} and", fieldname,(ctrl as RadioButton).Checked?1:0);

                            break;
                        case "CheckBox":
                            // continue moves on to the next field and skips the shared break.
                            if ((ctrl as CheckBox).ToolTip == "od")
                            {
                                continue;
                            }

                            sb.AppendFormat(" {0}={1} and", fieldname, (ctrl as CheckBox).Checked ? 1 : 0);

                            break;
                        case "DropDownList":
                            if ((ctrl as DropDownList).SelectedIndex > 0)
                            {
                                // Index 0 is taken as the no-filter entry; any other choice
                                // matches values that start with SelectedValue.
                                sb.AppendFormat(" {0} like {1} and", fieldname, AddParam((ctrl as DropDownList).SelectedValue + "%"));
                            }
                            break;
                        default:
                            break;
                    }

                }

            }

            // Drops the final "and": " [age]=@p0 and" becomes " [age]=@p0 ". When there are no
            // clauses the builder is empty and is returned as it is.
            if (sb.Length > 3)
            {
                sb.Remove(sb.Length - 3, 3);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the ORDER BY text from checked CheckBoxes that sit directly inside DivOrderBy,
        /// each sorting its own ID in descending order; without that container, or with nothing
        /// checked, it falls back to id desc.
        /// </summary>
        string GetOrder()
        {
            Control odDiv = this.tagPage.FindControl("DivOrderBy");

            if (odDiv == null)
            {
                return "order by id desc";
            }

            StringBuilder orderby = new StringBuilder();

            foreach (Control ctrl in odDiv.Controls)
            {
                switch (ctrl.GetType().Name)
                {
                    case "CheckBox":
                        if ((ctrl as CheckBox).Checked)
                        {
                            orderby.Append(ctrl.ID + " desc,");
                        }

                        break;
                    default:
                        break;
                }
            }

            if (orderby.Length > 0)
            {
                // Cuts the trailing comma: with boxes price and hits checked the result is order
                // by price desc,hits desc.
                return "order by " + orderby.ToString().Substring(0, orderby.Length - 1);
            }
            else
            {
                return "order by id desc";
            }
        }

        /// <summary>
        /// 查询返回table
        /// </summary>
        /// <param name="query">所有查询语句</param>
        /// <returns></returns>
        public DataTable Select(string query)
        {
            // Runs the caller's SQL text unchanged and without parameters; the connection is
            // disposed when the using block ends.
            using (SQLiteConnection conn = new SQLiteConnection(this.connStr))
            {
                if(SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }

                return SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, query);
            }
        }

        /// <summary>
        /// Works like Select but returns the single value SQLiteHelper.ExecuteScalar yields for the
        /// query.
        /// </summary>
        public object SelectScalar(string query)
        {
            using (SQLiteConnection conn = new SQLiteConnection(this.connStr))
            {
                if(SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }

                return SQLiteHelper.ExecuteScalar(conn, CommandType.Text, query);
            }
        }
    }
}
