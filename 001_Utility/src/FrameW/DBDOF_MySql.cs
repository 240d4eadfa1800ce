/*
 * Binds an ASP.NET form to one MySQL table. The table name comes from a TableAttribute on the type
 * given to the constructor, and the column list comes from rows of Def_Tables, which are loaded on
 * first use and kept for the instance. Read copies the first matching row into controls whose IDs
 * equal the field names. Save and Insert walk the same column list, take values from those
 * controls and build a parameterised UPDATE or INSERT. Each data operation opens its own
 * connection in a using block, logs any exception through ErrorHandler.ErrTarget, sets ErrDesc,
 * and returns false or 0 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using MySql.Data.MySqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace Utility.FrameW
{

    /// <summary>
    /// DBDOF类,实现数据库基本操作功能
    /// </summary>
    public class DBDOF_MySql
    {
        /// <summary>
        /// DB连接字符串
        /// </summary>
        public string ConnectionString = MyHelper.ConnectionString;

        /// <summary>
        /// 操作数据库的数据类型
        /// </summary>
        private Type uType;
        /// <summary>
        /// 操作数据库的表名
        /// </summary>
        private string TableName;

        /// <summary>
        /// 界面中包含放置数据库中各字段的控件的form
        /// </summary>
        private HtmlForm tagForm;

        /// <summary>
        /// 异常类
        /// </summary>
        public Exception Ex;
        /// <summary>
        /// 错误描述
        /// </summary>
        public string ErrDesc;
        /// <summary>
        /// Def_Tables rows for this table, read through the columns Fieldname, IsIdentity, DefValue
        /// and fieldType. The first Read, Save or Insert fills it, and later calls on the same
        /// instance reuse it.
        /// </summary>
        private DataTable TblCol;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="page">放置数据库中各字段的控件的form类型变量</param>
        /// <param name="pageType">数据操作使用的类型，用于获取表名</param>
        public DBDOF_MySql(HtmlForm page, Type pageType)
        {
            tagForm = page;
            uType = pageType;
            // Without a TableAttribute, TableName stays null. Read, Save, Insert and Delete then
            // throw before building any SQL, and their catch blocks turn that into a false result.
            TableAttribute attr = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));
            if (attr != null)
            {
                TableName = attr.TableName;
            }
        }

        private void LoadTblCol( MySqlConnection conn)
        {
            // Loads the column definitions on the connection the calling operation is about to
            // use. The table name is passed as a parameter, not spliced into the text.
            TblCol = MyHelper.ExecuteDataTable(conn, CommandType.Text, "select * from Def_Tables where tblname=@tblname", new MySqlParameter("@tblname", TableName));
        }

        private static string AddParam(List<MySqlParameter> parms, object value)
        {
            // Parameter names follow the list's current count, so they come out as @p0, @p1 and so
            // on in the order the values are added. The third value added, for example, becomes
            // @p2. Every value is bound as its Convert.ToString text.
            string name = "@p" + parms.Count;
            parms.Add(new MySqlParameter(name, Convert.ToString(value)));
            return name;
        }

        /// <summary>
        /// 读取记录
        /// </summary>
        /// <param name="where">读取记录时的条件</param>
        /// <returns>是 读取成功 返回true  否 读取失败 返回false</returns>
        public bool Read(string where)
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }

                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    // The column list must exist before the loop below, because it decides which
                    // controls get filled.
                    if (TblCol == null) LoadTblCol(conn);

                    // The caller's condition is appended after WHERE as raw SQL text, so the
                    // caller supplies the whole condition.
                    MySqlDataReader dr = MyHelper.ExecuteReader(conn, CommandType.Text, "select * from " + TableName + "  where " + where);

                    // Only the first row is used. If nothing matches, the controls keep their
                    // current values and Read still returns true.
                    if (dr.Read() == true)
                    {
                        string fieldName;
                        Control control;

                        for (int i = 0; i < TblCol.Rows.Count; i++)
                        {
                            // A column is shown only when the form has a control whose ID equals
                            // its Fieldname. Otherwise FindControl returns null and the column is
                            // skipped.
                            fieldName = TblCol.Rows[i]["Fieldname"].ToString();

                            if ((control = tagForm.FindControl(fieldName)) != null)
                            {
                                // The switch matches the control's runtime type name exactly, so a
                                // type with any other name falls to default and is left unfilled.
                                switch (control.GetType().Name)
                                {
                                    case "TextBox":
                                    case "Label":
                                        // Text is set through reflection. A DBNull value becomes
                                        // an empty string through ToString.
                                        control.GetType().GetProperty("Text").SetValue(control, dr[fieldName].ToString(), null);
                                        break;
                                    // A boolean column drives a pair of radio buttons. The control
                                    // named after the field is checked when the value is true, and
                                    // the control with "1" appended gets the opposite state. That
                                    // second control must exist, or the cast yields null and
                                    // setting Checked throws, which makes Read return false.
                                    case "RadioButton":
                                        (control as RadioButton).Checked = dr[fieldName].Equals(true);
                                        (tagForm.FindControl(fieldName + "1") as RadioButton).Checked = !Equals(dr[fieldName], true);
                                        break;
                                    // The box is checked only when the value's text is exactly
                                    // "1". Any other text, including DBNull's empty string, leaves
                                    // it unchecked.
                                    case "CheckBox":
                                        (control as CheckBox).Checked = (dr[fieldName].ToString()=="1") ;
                                        break;
                                    // The editor control takes the value through its InnerText
                                    // property.
                                    case "controls_editor_ascx":
                                        control.GetType().GetProperty("InnerText").SetValue(control, dr[fieldName].ToString(), null);
                                        break;
                                    case "CKEditorControl":
                                        control.GetType().GetProperty("Text").SetValue(control, dr[fieldName].ToString(), null);
                                        break;
                                    case "DropDownList":
                                        DropDownList ddl = (control as DropDownList);
                                        // For a value with no matching item, FindByValue returns
                                        // null and IndexOf returns -1, which clears the selection.
                                        ddl.SelectedIndex = ddl.Items.IndexOf(ddl.Items.FindByValue(dr[fieldName].ToString()));
                                        break;
                                    case "HtmlTextArea":
                                        HtmlTextArea hta = (control as HtmlTextArea);
                                        hta.Value = dr[fieldName].ToString();
                                        break;
                                    case "HtmlInputHidden":
                                        HtmlInputHidden hi = (control as HtmlInputHidden);
                                        hi.Value = dr[fieldName].ToString();
                                        break;
                                    default:
                                        // Inside this switch, continue just moves on to the next
                                        // column, the same as break would here.
                                        continue;
                                }
                            }
                        }
                    }

                    // The reader is closed explicitly inside the using block, and the using then
                    // disposes the connection.
                    if (dr.IsClosed == false)
                        dr.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                // The exception is logged and replaced by a false result and a fixed ErrDesc text,
                // so callers must check the return value.
                ErrorHandler.ErrTarget.SaveExceptionToLog(e);
                ErrDesc = "DBDOA.Read读取数据出错";
                return false;
            }
        }

        /// <summary>
        /// 保存数据库的操作（更新记录）
        /// </summary>
        /// <param name="where">更新记录操作的条件</param>
        /// <returns>是 保存成功 返回true 否 保存失败 返回false</returns>
        public bool Save(string where)
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }

                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    if (TblCol == null) LoadTblCol(conn);

                    string fieldName;
                    Control control;
                    StringBuilder updatestr = new StringBuilder();
                    List<MySqlParameter> parms = new List<MySqlParameter>();
                    // The statement grows as "update T set `a`=@p0,`b`=@p1," and so on. The
                    // trailing comma is removed after the loop.
                    updatestr.Append("update " + TableName + " set ");

                    object objTemp = null;

                    for (int i = 0; i < TblCol.Rows.Count; i++)
                    {
                        // Columns flagged IsIdentity in Def_Tables are never part of the update.
                        if (!TblCol.Rows[i]["IsIdentity"].Equals(true))
                        {
                            fieldName = TblCol.Rows[i]["Fieldname"].ToString();

                            if ((control = tagForm.FindControl(fieldName)) != null)
                            {
                                // Disabled or hidden controls are left out, so their columns keep
                                // the stored value. Enabled is checked only when the control type
                                // has that property, while Visible belongs to every Control.
                                if (control.GetType().GetProperty("Enabled") != null)
                                {
                                    if (control.GetType().GetProperty("Enabled").GetValue(control, null).Equals(false)) continue;
                                }
                                if (control.GetType().GetProperty("Visible").GetValue(control, null).Equals(false)) continue;

                                switch (control.GetType().Name)
                                {
                                    case "TextBox":
                                        objTemp = control.GetType().GetProperty("Text").GetValue(control, null);
                                        // An empty TextBox falls back to the column's DefValue.
                                        // When there is no default, the column is omitted and
                                        // keeps its stored value.
                                        if (objTemp == null || objTemp.Equals(""))
                                        {
                                            if (TblCol.Rows[i]["DefValue"] == DBNull.Value)
                                                continue;

                                            // For datetime columns the default is written into the
                                            // SQL text as it stands, not bound. It is therefore
                                            // read as SQL rather than as a parameter value.
                                            if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                            {
                                                updatestr.AppendFormat("`{0}`={1},", fieldName, TblCol.Rows[i]["DefValue"]);
                                                continue;
                                            }
                                            // Other defaults are bound as text parameters.
                                            updatestr.AppendFormat("`{0}`={1},", fieldName, AddParam(parms, TblCol.Rows[i]["DefValue"]));
                                            continue;
                                        }
                                        else
                                        {
                                            // Non-empty text is bound as a parameter, and continue
                                            // moves straight on to the next column.
                                            updatestr.AppendFormat("`{0}`={1},", fieldName, AddParam(parms, objTemp.ToString()));
                                            continue;
                                        }
                                    case "RadioButton":
                                        // Only the field-named radio button is read here, written
                                        // as a literal 1 or 0. Unlike the other cases, the column
                                        // name is not back-quoted.
                                        updatestr.AppendFormat("{0}={1},", fieldName, (control as RadioButton).Checked ? 1 : 0);
                                        break;
                                    case "CheckBox":
                                        updatestr.AppendFormat("{0}={1},", fieldName, (control as CheckBox).Checked ? 1 : 0);
                                        break;
                                    case "controls_editor_ascx":
                                        // The editor text goes into the field itself, and a second
                                        // column named after the field plus "html" receives the
                                        // result of Utility.UBB.Ubb.Decode on the same text. The
                                        // table needs both columns.
                                        updatestr.AppendFormat("`{0}`={1},", fieldName, AddParam(parms, control.GetType().GetProperty("InnerText").GetValue(control, null)));
                                        // When a codetype DropDownList exists and something other
                                        // than its first item is selected, its SelectedValue is
                                        // passed to Decode as a second argument. Otherwise the
                                        // one-argument Decode is used.
                                        if(tagForm.FindControl("codetype") != null && (tagForm.FindControl("codetype") as DropDownList).SelectedIndex > 0)
                                            updatestr.AppendFormat("`{0}html`={1},", fieldName, AddParam(parms, Utility.UBB.Ubb.Decode(control.GetType().GetProperty("InnerText").GetValue(control, null).ToString(), (tagForm.FindControl("codetype") as DropDownList).SelectedValue)));
                                        else
                                            updatestr.AppendFormat("`{0}html`={1},", fieldName, AddParam(parms, Utility.UBB.Ubb.Decode(control.GetType().GetProperty("InnerText").GetValue(control, null).ToString())));//解析UBB码函数
                                        break;
                                    case "CKEditorControl":
                                        updatestr.AppendFormat("`{0}`={1},", fieldName, AddParam(parms, control.GetType().GetProperty("Text").GetValue(control, null)));
                                        break;
                                    case "DropDownList":
                                        updatestr.AppendFormat("`{0}`={1},", fieldName, AddParam(parms, (control as DropDownList).SelectedValue));
                                        break;
                                    case "HiddenField":
                                        updatestr.AppendFormat("`{0}`={1},", fieldName, AddParam(parms, (control as HiddenField).Value));
                                        break;
                                    case "HtmlTextArea":
                                        // The value comes from the posted form field named after
                                        // the field plus "editor", not from the control, and
                                        // single quotes become back-quotes before binding. If that
                                        // form field was not posted, Form returns null and Replace
                                        // throws, so Save returns false.
                                        updatestr.AppendFormat("`{0}`={1},", fieldName, AddParam(parms, HttpContext.Current.Request.Form[fieldName + "editor"].Replace('\'', '`')));
                                        break;
                                    case "HtmlInputHidden":
                                        updatestr.AppendFormat("`{0}`={1},", fieldName, AddParam(parms, HttpContext.Current.Request.Form[fieldName + "editor"].Replace('\'', '`')));
                                        break;
                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                    // Removes the final comma. If no column produced a value, this instead strips
                    // the space after "set", the statement is invalid, and Save returns false.
                    updatestr.Remove(updatestr.Length - 1, 1);
                    // The condition is appended as raw SQL, as in Read.
                    updatestr.Append(" where " + where);

                    // The parameter list is in the same order as the @p names in the text, since
                    // AddParam named them by position.
                    MyHelper.ExecuteNonQuery(conn, CommandType.Text, updatestr.ToString(), parms.ToArray());
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(e);
                ErrDesc = "DBDOA.Save保存数据出错";
                return false;
            }
        }

        /// <summary>
        /// 执行添加记录
        /// </summary>
        /// <returns>是 添加成功 返回true 否 添加失败 返回false</returns>
        public bool Insert()
        {
            string fieldName;
            Control control;
            StringBuilder insertfield, fieldvalue;
            object objTemp = null;

            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }

                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    if (TblCol == null) LoadTblCol(conn);

                    insertfield = new StringBuilder();
                    fieldvalue = new StringBuilder();
                    List<MySqlParameter> parms = new List<MySqlParameter>();

                    for (int i = 0; i < TblCol.Rows.Count; i++)
                    {
                        if (!TblCol.Rows[i]["IsIdentity"].Equals(true))
                        {
                            fieldName = TblCol.Rows[i]["Fieldname"].ToString();

                            if ((control = tagForm.FindControl(fieldName)) != null)
                            {
                                // Unlike Save, only Visible is checked here, so disabled controls
                                // are still inserted.
                                if (control.GetType().GetProperty("Visible").GetValue(control, null).Equals(false)) continue;

                                switch (control.GetType().Name)
                                {
                                    case "TextBox"://文本框
                                        objTemp = (control as TextBox).Text;
                                        // Empty text uses DefValue, as in Save. With no default
                                        // the column is left out of both lists, and the database
                                        // supplies its value on insert.
                                        if (objTemp == null || objTemp.Equals(""))
                                        {
                                            if (TblCol.Rows[i]["DefValue"] == DBNull.Value)
                                                continue;

                                            if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                            {
                                                // Datetime defaults go into the values list as raw
                                                // SQL text, the same as in Save.
                                                insertfield.AppendFormat("`{0}`,", fieldName);
                                                fieldvalue.AppendFormat("{0},", TblCol.Rows[i]["DefValue"]);
                                                continue;
                                            }
                                            else
                                            {
                                                insertfield.AppendFormat("`{0}`,", fieldName);
                                                fieldvalue.AppendFormat("{0},", AddParam(parms, TblCol.Rows[i]["DefValue"]));
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // The column name and its value are always appended
                                            // together, so the two lists stay aligned position by
                                            // position.
                                            insertfield.AppendFormat("`{0}`,", fieldName);
                                            fieldvalue.AppendFormat("{0},", AddParam(parms, objTemp.ToString()));
                                            continue;
                                        }
                                    case "RadioButton"://单选按钮
                                        // Written as a literal 1 or 0, with the column name not
                                        // back-quoted.
                                        insertfield.AppendFormat("{0},", fieldName);
                                        fieldvalue.AppendFormat("{0},", (control as RadioButton).Checked ? 1 : 0);
                                        break;
                                    case "CheckBox"://复选按钮
                                        insertfield.AppendFormat("{0},", fieldName);
                                        fieldvalue.AppendFormat("{0},", (control as CheckBox).Checked ? 1 : 0);
                                        break;
                                    case "controls_editor_ascx"://框架中的编辑器
                                        insertfield.AppendFormat("`{0}`,", fieldName);
                                        fieldvalue.AppendFormat("{0},", AddParam(parms, control.GetType().GetProperty("InnerText").GetValue(control, null)));
                                        // Insert also fills the field plus "html" column, using
                                        // the same codetype choice as Save.
                                        insertfield.AppendFormat("`{0}html`,", fieldName);
                                        if(tagForm.FindControl("codetype") != null && (tagForm.FindControl("codetype") as DropDownList).SelectedIndex > 0)
                                            fieldvalue.AppendFormat("{0},", AddParam(parms, Utility.UBB.Ubb.Decode(control.GetType().GetProperty("InnerText").GetValue(control, null).ToString(), (tagForm.FindControl("codetype") as DropDownList).SelectedValue)));
                                        else
                                            fieldvalue.AppendFormat("{0},", AddParam(parms, Utility.UBB.Ubb.Decode(control.GetType().GetProperty("InnerText").GetValue(control, null).ToString())));//解析UBB码函数
                                        break;
                                    case "CKEditorControl":
                                        insertfield.AppendFormat("`{0}`,", fieldName);
                                        fieldvalue.AppendFormat("{0},", AddParam(parms, control.GetType().GetProperty("Text").GetValue(control, null)));
                                        break;
                                    case "DropDownList"://列表框
                                        insertfield.AppendFormat("`{0}`,", fieldName);
                                        fieldvalue.AppendFormat("{0},", AddParam(parms, (control as DropDownList).SelectedValue));
                                        break;
                                    case "HiddenField":
                                        insertfield.AppendFormat("`{0}`,", fieldName);
                                        fieldvalue.AppendFormat("{0},", AddParam(parms, (control as HiddenField).Value));
                                        break;
                                    case "HtmlTextArea"://文本域
                                        insertfield.AppendFormat("`{0}`,", fieldName);
                                        // The value is read from the posted field plus "editor"
                                        // with quotes replaced, as in Save, and a missing form
                                        // field makes Insert return false.
                                        fieldvalue.AppendFormat("{0},", AddParam(parms, HttpContext.Current.Request.Form[fieldName + "editor"].Replace('\'', '`')));
                                        break;
                                    case "HtmlInputHidden":
                                        insertfield.AppendFormat("`{0}`,", fieldName);
                                        fieldvalue.AppendFormat("{0},", AddParam(parms, HttpContext.Current.Request.Form[fieldName + "editor"].Replace('\'', '`')));
                                        break;
                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                    // Drops both trailing commas. If no column was collected, both builders are
                    // empty, Remove(-1, 1) throws, and Insert returns false.
                    insertfield.Remove(insertfield.Length - 1, 1);
                    fieldvalue.Remove(fieldvalue.Length - 1, 1);
                    // For example, one text field and one checkbox give: insert into T (
                    // `Title`,Top) values(@p0,1).
                    string SqlStr = "insert into " + TableName + " ( " + insertfield.ToString() + ") values(" + fieldvalue.ToString() + ")";

                    MyHelper.ExecuteNonQuery(conn, CommandType.Text, SqlStr, parms.ToArray());
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(e);
                ErrDesc = "DBDOA.Save添加数据出错";
                return false;
            }
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="where">删除操作的条件</param>
        /// <returns>是 删除成功 返回true 否 删除失败 返回false</returns>
        public bool Delete(string where)
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }

                // Delete needs no column list, so TblCol is not loaded. The condition is appended
                // as raw SQL.
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    MyHelper.ExecuteNonQuery(conn, CommandType.Text, "delete  from " + TableName + "  where " + where);
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(e);
                ErrDesc = "DBDOA.Read删除数据出错";
                return false;
            }
        }

        /// <summary>
        /// 获取表的自增加字段（默认Id）最大值加1。
        /// </summary>
        /// <returns>自增加字段最大值加1。</returns>
        public int GenID()
        {
            // Uses a column named Id on this instance's table.
            return GenID(TableName, "Id");
        }

        /// <summary>
        /// 获取表的参数指定的字段最大值加1。
        /// </summary>
        /// <param name="pkey">字段名称。</param>
        /// <returns>指定的字段最大值加1。</returns>
        public int GenID(string pkey)
        {
            return GenID(TableName, pkey);
        }

        /// <summary>
        /// 获取表的参数指定的字段最大值加1。
        /// </summary>
        /// <param name="tblname">表名称。</param>
        /// <param name="pkey">字段名称。</param>
        /// <returns>指定的字段最大值加1。</returns>
        public int GenID(string tblname, string pkey)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    // MAX(pkey)+1 is computed in SQL, so for existing ids 1, 2 and 7 the result is
                    // 8. The table and field names go into the text as given.
                    object result = MyHelper.ExecuteScalar(conn, CommandType.Text, "select max(" + pkey + ")+1 from " + tblname);

                    // MAX over an empty table is NULL, and NULL+1 is also NULL, so the first row
                    // gets 1.
                    if (result == null || result == DBNull.Value) return 1;
                    else return Convert.ToInt32(result);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(e);
                ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                // On error the method returns 0 instead of an id, after logging and setting
                // ErrDesc.
                return 0;
            }
        }
    }
}
