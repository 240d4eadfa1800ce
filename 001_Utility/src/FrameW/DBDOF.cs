/*
 * Binds the columns of one database table to the controls of an ASP.NET form. It can load a row
 * into the controls, write control values back as an update or an insert, delete rows and compute
 * the next id. The table name comes from a TableAttribute on the page type given to the
 * constructor. The column list is read from the Def_Tables metadata table on first use and cached
 * in TblCol for later calls on the same instance. Each column's Fieldname is looked up as a
 * control ID on the form, and the control's runtime type name decides how its value is read or
 * written, with failures reported through the return value and ErrDesc.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data;
using Utility.DB;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace Utility.FrameW
{
    public class DBDOF
    {
        /// <summary>
        /// Page type whose TableAttribute supplies TableName; in the shown code it is used only by
        /// the constructor.
        /// </summary>
        private Type uType;

        /// <summary>
        /// Stays null when the page type has no TableAttribute; Read, Save, Insert and Delete then
        /// throw before opening any connection, and that exception is caught and returned as false.
        /// </summary>
        private String TableName;
        /// <summary>
        /// Form searched by FindControl for a control whose ID equals each column's field name.
        /// </summary>
        System.Web.UI.HtmlControls.HtmlForm tagForm;
        /// <summary>
        /// Copied from SqlHelper when the object is built; it can be replaced before calling an
        /// operation, since each operation opens its own connection from it.
        /// </summary>
        public String ConnectionString = SqlHelper.ConnectionString;

        /// <summary>
        /// Set only by GenID when it fails; the other operations log their exceptions instead of
        /// storing them here.
        /// </summary>
        public Exception Ex;
        /// <summary>
        /// Not cleared on success, so it describes the last failure only right after a call
        /// returned false, or after GenID returned 0.
        /// </summary>
        public String ErrDesc;
        /// <summary>
        /// Reads TableAttribute from pageType through reflection; without the attribute TableName
        /// stays null.
        /// </summary>
        public DBDOF(System.Web.UI.HtmlControls.HtmlForm page,Type pageType)
        {
           this.tagForm=page;
           this.uType = pageType;
           TableAttribute attr = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));
           if (attr != null)
           {
               TableName = attr.TableName;
           }
        }
        /// <summary>
        /// One Def_Tables row per column, read here for Fieldname, IsIdentity, DefValue and
        /// fieldType; null until the first Read, Save or Insert loads it.
        /// </summary>
        private System.Data.DataTable  TblCol;
        //加载表列信息
        private void LoadTblCol(SqlConnection conn)
        {
            // A null TableName is sent as DBNull, and comparing with NULL matches no rows, so
            // TblCol would come back empty rather than the query failing.
            TblCol = SqlHelper.ExecuteDataTable(conn, CommandType.Text, "select * from Def_Tables where tblname=@tblname", new SqlParameter("@tblname", (object)TableName ?? DBNull.Value));
        }
        //添加参数并返回参数名
        private static String AddParam(List<SqlParameter> SqlParams, Object value)
        {
            // Names follow the list's current count, so they are unique within one statement: the
            // first value becomes @p0, the next @p1, and so on.
            String name = "@p" + SqlParams.Count;
            // A null value is bound as an empty string, so the column receives '' rather than SQL
            // NULL.
            SqlParams.Add(new SqlParameter(name, value ?? ""));
            return name;
        }
        /// <summary>
        /// Loads the first row matching the where text into the form controls; it returns true even
        /// when no row matches, leaving the controls as they were.
        /// </summary>
        public bool Read(String where)
        {
            SqlDataReader dr;
            Control control;
            String field;
            DropDownList cobx;
            HtmlTextArea html;
            try
            {
                if (String.IsNullOrEmpty(TableName))
                    throw new Exception("TableName Is Null");
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        // Loaded once per instance and reused by later calls, so changes to
                        // Def_Tables after that are not seen by this object.
                        LoadTblCol(conn);
                    }
                    // where is appended as raw SQL text, so callers pass a complete condition such
                    // as Id=5.
                    dr = SqlHelper.ExecuteReader(conn, CommandType.Text, "select * from " + TableName + "  where " + where);
                    // Only the first matching row is used; any further rows are ignored.
                    if (dr.Read())
                    {
                        for (int i = 0; i < TblCol.Rows.Count; i++)
                        {

                            field = TblCol.Rows[i]["Fieldname"].ToString();
                            // Columns with no control of the same ID are skipped, so a page may
                            // bind only some of the table's fields.
                            control = tagForm.FindControl(field);
                            if (control == null)
                            {
                                continue;
                            }
                            // Dispatch is on the exact runtime type name, so a control whose type
                            // is a subclass of these falls through and is left untouched.
                            switch (control.GetType().Name)
                            {
                                case "TextBox":
                                    control.GetType().GetProperty("Text").SetValue(control, dr[field].ToString(), null);
                                    break;
                                case "Label":
                                    control.GetType().GetProperty("Text").SetValue(control, dr[field].ToString(), null);
                                    break;
                                // A boolean column drives a pair of radio buttons: the control
                                // named after the field is checked when the value is true, and the
                                // one with a 1 suffix otherwise; for field Sex, true checks Sex
                                // and unchecks Sex1, while false or DBNull does the reverse.
                                case "RadioButton":
                                    (control as RadioButton).Checked = dr[field].Equals(true);
                                    (tagForm.FindControl(field + "1") as RadioButton).Checked = !dr[field].Equals(true);
                                    break;
                                // Both false and DBNull leave the box unchecked, since only a
                                // boxed true compares equal.
                                case "CheckBox":
                                    (control as CheckBox).Checked = dr[field].Equals(true);
                                    break;
                                // Set through reflection on InnerText because this control is
                                // matched only by its type name.
                                case "controls_editor_ascx":
                                    control.GetType().GetProperty("InnerText").SetValue(control, dr[field].ToString(), null);
                                    break;
                                case "DropDownList":
                                    cobx = control as DropDownList;
                                    // FindByValue returns null when no item has this value,
                                    // IndexOf then gives -1, and setting SelectedIndex to -1
                                    // clears the selection.
                                    cobx.SelectedIndex = cobx.Items.IndexOf(cobx.Items.FindByValue(dr[field].ToString()));
                                    break;
                                case "HtmlTextArea":
                                    html = control as HtmlTextArea;
                                    html.Value = dr[field].ToString();
                                    break;
                                case "HtmlInputHidden":
                                    HtmlInputHidden htmlhidden = control as HtmlInputHidden;
                                    htmlhidden.Value = dr[field].ToString();
                                    break;
                            }
                        }
                    }
                    // The reader is closed before the using block disposes the connection.
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    
                }
                return true;
            }
            catch (Exception err)
            {
                // Every failure, including a missing TableName, is logged and turned into false
                // instead of propagating to the page.
                ErrorHandler.ErrTarget.SaveExceptionToLog(err);
                ErrDesc = "DBDOA.Read读取数据出错";
                return false;
            }
        }
        //保存数据
        public bool Save(String where)
        {
            // Builds one UPDATE from every non-identity column whose control is present, enabled
            // and visible, then runs it with the where text; skipped columns keep their stored
            // values.
            System.Text.StringBuilder Sql = new System.Text.StringBuilder();
            List<SqlParameter> SqlParams = new List<SqlParameter>();
            String field;
            Control control;
            Object sValue=null;
            try
            {
                if (String.IsNullOrEmpty(TableName)) throw new Exception("TableName Is Null");
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    Sql.Append("update " + TableName + " set ");
                    for (int i = 0; i < TblCol.Rows.Count; i++)
                    {
                        // Identity columns are never written, since the database generates them.
                        if (TblCol.Rows[i]["IsIdentity"].Equals(true))
                            continue;
                        field = TblCol.Rows[i]["Fieldname"].ToString();
                        if ((control = tagForm.FindControl(field)) == null)
                            continue;
                        //判断控件有木有Enabled
                        if (control.GetType().GetProperty("Enabled") != null && control.GetType().GetProperty("Enabled").GetValue(control, null).Equals(false))
                            continue;
                        //有木有Visible
                        if (control.GetType().GetProperty("Visible").GetValue(control, null).Equals(false))
                            continue;
                        // Controls that have no Enabled property are still saved, while any
                        // control with Visible false is skipped; the type name then picks how the
                        // value is read.
                        switch (control.GetType().Name)
                        {
                            case "TextBox":
                                sValue = control.GetType().GetProperty("Text").GetValue(control, null);
                                // Empty text writes the column's DefValue instead, or leaves the
                                // column out of the statement when DefValue is DBNull.
                                if (sValue == null || sValue.Equals(""))
                                {
                                    if (TblCol.Rows[i]["DefValue"] == DBNull.Value)
                                        continue;
                                    if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                    {
                                        // For datetime columns the default is placed into the SQL
                                        // text rather than bound as a parameter, so the server
                                        // evaluates the stored default as an expression.
                                        Sql.AppendFormat("[{0}]={1},", field, TblCol.Rows[i]["DefValue"]);
                                    }
                                    else
                                    {
                                        Sql.AppendFormat("[{0}]={1},", field, AddParam(SqlParams, TblCol.Rows[i]["DefValue"]));
                                    }
                                }
                                else
                                {
                                    // Single quotes are replaced by backticks before binding, so
                                    // O'Neil is stored as O`Neil.
                                    Sql.AppendFormat("[{0}]={1},", field, AddParam(SqlParams, sValue.ToString().Replace('\'', '`')));
                                }
                                break;
                            case "RadioButton":
                                // Checked state is written as a literal 1 or 0 without a
                                // parameter, and the column name is not bracketed here.
                                Sql.AppendFormat("{0}={1},", field, (control as RadioButton).Checked ? 1 : 0);
                                break;
                            case "CheckBox":
                                Sql.AppendFormat("{0}={1},", field, (control as CheckBox).Checked ? 1 : 0);
                                break;
                            case "controls_editor_ascx":
                                // The editor's raw text goes to the field column, and a copy
                                // passed through Ubb.Decode goes to the column named field plus
                                // html; for field Body these are Body and Bodyhtml.
                                Sql.AppendFormat("[{0}]={1},",field, AddParam(SqlParams, control.GetType().GetProperty("InnerText").GetValue(control, null)));
                                //判断HTML标记已经关闭
                                if (tagForm.FindControl("codetype") != null && (tagForm.FindControl("codetype") as DropDownList).SelectedIndex > 0)
                                {
                                    // When a DropDownList with ID codetype exists and an item past
                                    // its first is selected, its value is passed as Decode's
                                    // second argument; otherwise the one-argument overload is
                                    // used.
                                    Sql.AppendFormat("[{0}html]={1},",field, AddParam(SqlParams, Utility.UBB.Ubb.Decode(control.GetType().GetProperty("InnerText").GetValue(control, null).ToString(), (tagForm.FindControl("codetype") as DropDownList).SelectedValue)));
                                }
                                else
                                {
                                    Sql.AppendFormat("[{0}html]={1},", field, AddParam(SqlParams, Utility.UBB.Ubb.Decode(control.GetType().GetProperty("InnerText").GetValue(control, null).ToString())));
                                }
                                break;
                            case "DropDownList":
                                Sql.AppendFormat("[{0}]={1},",field, AddParam(SqlParams, (control as DropDownList).SelectedValue));
                                break;
                            case "HiddenField":
                                Sql.AppendFormat("[{0}]={1},", field, AddParam(SqlParams, (control as HiddenField).Value));
                                break;
                            case "HtmlTextArea":
                                // The value comes from the posted form field named field plus
                                // editor, not from the control, so the page must post an input
                                // with that name; if it is absent, Form returns null, Replace
                                // throws, and Save returns false.
                                Sql.AppendFormat("[{0}]={1},",field, AddParam(SqlParams, System.Web.HttpContext.Current.Request.Form[field+"editor"].Replace('\'', '`')));
                                break;
                            case "HtmlInputHidden":
                                Sql.AppendFormat("[{0}]={1},", field, AddParam(SqlParams, System.Web.HttpContext.Current.Request.Form[field + "editor"].Replace('\'', '`')));
                                break;
                        }
                    }
                    // Drops the trailing comma of the last assignment; if no column contributed
                    // one, this removes the space after set, and the resulting statement fails to
                    // run, so Save returns false.
                    Sql.Remove(Sql.Length - 1, 1);


                    // An empty where leaves a bare where keyword, so the statement fails instead
                    // of updating every row.
                    Sql.Append(" where " + where);


                    // Parameters are passed in the order AddParam created them, matching the @p
                    // names in the text.
                    SqlHelper.ExecuteNonQuery(conn, CommandType.Text, Sql.ToString(), SqlParams.ToArray());
                }
                return true;
            }
            catch (Exception err)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(err);
                ErrDesc = "DBDOA.Save保存数据出错";
                return false;
            }
        }
        /// <summary>
        /// Builds an INSERT from the same column walk as Save, but without the Enabled check, so
        /// disabled controls are inserted too; identity columns are left for the database to fill.
        /// </summary>
        public bool Insert()
        {
            System.Text.StringBuilder ColList, ValueList;//列表
            List<SqlParameter> SqlParams = new List<SqlParameter>();
            String field;//当前字段名称
            Control control;
            Object sValue=null;
            String Sql;//执行sql语句
            try
            {
                if (String.IsNullOrEmpty(TableName)) throw new Exception("TableName Is Null");
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    ColList = new StringBuilder();
                    ValueList = new StringBuilder();
                    for (int i = 0; i < TblCol.Rows.Count; i++)
                    {
                        //是否自动增加的列
                        if (TblCol.Rows[i]["IsIdentity"].Equals(true))
                            continue;
                        field = TblCol.Rows[i]["Fieldname"].ToString();
                        if ((control = tagForm.FindControl(field)) == null)
                            continue;
                        //有木有Visible
                        if (control.GetType().GetProperty("Visible").GetValue(control, null).Equals(false))
                            continue;
                        switch (control.GetType().Name)
                        {
                            case "TextBox":
                                sValue = (control as TextBox).Text;
                                // Empty text either inserts DefValue, with datetime defaults
                                // written as SQL text as in Save, or omits the column so the
                                // database supplies whatever it would for a missing column.
                                if (sValue == null || sValue.Equals(""))
                                {
                                    if (TblCol.Rows[i]["DefValue"] != DBNull.Value)
                                    {
                                        if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                        {
                                            ColList.AppendFormat("[{0}],", field);
                                            ValueList.AppendFormat("{0},", TblCol.Rows[i]["DefValue"]);
                                        }
                                        else
                                        {
                                            ColList.AppendFormat("[{0}],", field);
                                            ValueList.AppendFormat("{0},", AddParam(SqlParams, TblCol.Rows[i]["DefValue"]));
                                        }
                                    }
                                    // continue skips the shared appends below, since this branch
                                    // has already added both the column and the value, or has
                                    // deliberately added neither.
                                    continue;
                                }
                                ColList.AppendFormat("[{0}],", field);
                                ValueList.AppendFormat("{0},", AddParam(SqlParams, sValue.ToString().Replace('\'', '`')));
                                break;
                            case "RadioButton":
                                ColList.AppendFormat("{0},", field);
                                // Here the checked state is a quoted '1' or '0' literal, unlike
                                // the unquoted value in Save.
                                ValueList.AppendFormat("'{0}',", (control as RadioButton).Checked ? 1 : 0);
                                break;
                            case "CheckBox":
                                ColList.AppendFormat("{0},", field);
                                ValueList.AppendFormat("'{0}',", (control as CheckBox).Checked ? 1 : 0);
                                break;
                            case "controls_editor_ascx":
                                ColList.AppendFormat("[{0}],", field);
                                ValueList.AppendFormat("{0},", AddParam(SqlParams, control.GetType().GetProperty("InnerText").GetValue(control, null)));
                                // This control adds two columns, field and field plus html, and
                                // appends their values in the same order so ColList and ValueList
                                // stay aligned.
                                ColList.AppendFormat("[{0}html],", field);
                                //判断HTML标记已经关闭
                                if (tagForm.FindControl("codetype") != null && (tagForm.FindControl("codetype") as DropDownList).SelectedIndex > 0)
                                {
                                    ValueList.AppendFormat("{0},", AddParam(SqlParams, Utility.UBB.Ubb.Decode(control.GetType().GetProperty("InnerText").GetValue(control, null).ToString(), (tagForm.FindControl("codetype") as DropDownList).SelectedValue)));
                                }
                                else
                                {
                                    ValueList.AppendFormat("{0},", AddParam(SqlParams, Utility.UBB.Ubb.Decode(control.GetType().GetProperty("InnerText").GetValue(control, null).ToString())));
                                }
                                break;
                            case "DropDownList":
                                ColList.AppendFormat("[{0}],", field);
                                ValueList.AppendFormat("{0},", AddParam(SqlParams, (control as DropDownList).SelectedValue));
                                break;
                            case "HiddenField":
                                ColList.AppendFormat("[{0}],", field);
                                ValueList.AppendFormat("{0},", AddParam(SqlParams, (control as HiddenField).Value));
                                break;
                            case "HtmlTextArea":
                                ColList.AppendFormat("[{0}],", field);
                                ValueList.AppendFormat("{0},", AddParam(SqlParams, System.Web.HttpContext.Current.Request.Form[field + "editor"].Replace('\'', '`')));
                                break;      
                            case "HtmlInputHidden":
                                ColList.AppendFormat("[{0}],", field);
                                ValueList.AppendFormat("{0},", AddParam(SqlParams, System.Web.HttpContext.Current.Request.Form[field + "editor"].Replace('\'', '`')));
                                break; 
                        }
                    }
                    // Both lists end in a trailing comma that is removed here; they must hold the
                    // same number of entries, or the insert fails on mismatched columns and
                    // values.
                    ColList.Remove(ColList.Length - 1, 1);
                    ValueList.Remove(ValueList.Length - 1, 1);
                    Sql = "insert into " + TableName + " ( " + ColList.ToString() + ") values(" + ValueList.ToString() + ")";
                    SqlHelper.ExecuteNonQuery(conn, CommandType.Text, Sql, SqlParams.ToArray());
                }
                return true;
            }
            catch (Exception err)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(err);
                ErrDesc = "DBDOA.Save添加数据出错";
                return false;
            }
        }
        //删除数据
        public bool Delete(String where)
        {
            // Deletes every row matching the raw where text; it does not touch TblCol, so it works
            // even if the table has no Def_Tables entries.
            try
            {
                if (String.IsNullOrEmpty(TableName)) throw new Exception("TableName Is Null");
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {

                    SqlHelper.ExecuteNonQuery(conn, CommandType.Text, "delete  from " + TableName + "  where " + where);

                }
                return true;
            }
            catch (Exception err)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(err);
                ErrDesc = "DBDOA.Read删除数据出错";//设置错误描述
                return false;
            }
        }
        /// <summary>
        /// Uses the column named Id as the key for this object's table.
        /// </summary>
        public int GenID()
        { 
            return GenID(TableName,"Id");
        }
        public int GenID(String pkey)
        {
            return GenID(TableName, pkey);
        }
        /// <summary>
        /// Returns one more than the current maximum of pkey, or 1 for an empty table; on failure
        /// it returns 0 and stores the exception in Ex rather than logging it.
        /// </summary>
        public int GenID(String tblname,String pkey)
        { 
            //生成表ID
            Object sValue;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    // With a maximum of 41 the query yields 42; on an empty table max is NULL and
                    // NULL+1 stays NULL, so the DBNull check below returns 1.
                    sValue = SqlHelper.ExecuteScalar(conn, System.Data.CommandType.Text, "select max(" + pkey + ")+1 from " + tblname);
                    if (sValue == null || sValue == DBNull.Value)
                    {
                        return 1;
                    }
                    // Convert.ToInt32 accepts whatever numeric type the scalar comes back as,
                    // provided the value fits in an int.
                    return Convert.ToInt32(sValue);
                }
            }
            catch (Exception err)
            {
                Ex = err;
                ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }
    }
}
