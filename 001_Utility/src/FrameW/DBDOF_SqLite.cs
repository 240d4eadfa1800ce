/*
 * Binds the controls of an ASP.NET form to one row of a SQLite table. It reads a row into the
 * controls, writes control values back as an UPDATE or INSERT, deletes rows and proposes the next
 * integer key. The table name comes from a TableAttribute on the page type given to the
 * constructor, and the column list comes from the def_tables rows for that table, loaded once per
 * instance and shared by Read, Save and Insert. Each column is matched to the form control whose
 * ID equals its Fieldname, and the control's runtime type name decides how the value is read or
 * written. Every operation creates its own connection, applies the helper's password first when
 * one is configured, and takes its row selection as raw SQL text.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Reflection;
using Utility.DB;
using Utility.UBB;

namespace Utility.FrameW
{
    /// <summary>
    /// Holds the target form, the page type and the cached column list, so one instance serves one
    /// form and one table.
    /// </summary>
    public class DBDOF_SqLite
    {
        /// <summary>
        /// Page type whose TableAttribute supplies TableName; in this class it is read only by the
        /// constructor.
        /// </summary>
        private Type uType;
        /// <summary>
        /// Stays null when the page type has no TableAttribute, which makes Read, Save, Insert and
        /// Delete throw before any database access.
        /// </summary>
        private string TableName;
        /// <summary>
        /// Read from the helper when the object is built; the three-argument constructor replaces
        /// it afterwards.
        /// </summary>
        private string connStr = SQLiteHelper.ConnectionString;
        /// <summary>
        /// Form that FindControl searches for a control named after each column.
        /// </summary>
        private HtmlForm tagForm;
        public string ErrDesc;
        /// <summary>
        /// The attribute is looked up on pageType, not on the form, so TableAttribute must be on
        /// the page class passed in.
        /// </summary>
        public DBDOF_SqLite(System.Web.UI.HtmlControls.HtmlForm page, Type pageType)
        {
            this.tagForm = page;
            this.uType = pageType;

            TableAttribute attr = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));
            if (attr != null)
            {
                TableName = attr.TableName;
            }
        }
        /// <summary>
        /// The two-argument constructor runs first and resolves the table name, then this
        /// assignment overrides the connection string from the field initializer.
        /// </summary>
        public DBDOF_SqLite(System.Web.UI.HtmlControls.HtmlForm page, Type pageType, string dbConnStr)
            : this(page, pageType)
        {
             connStr = dbConnStr;
        }
        /// <summary>
        /// Rows of def_tables describing the table's columns (Fieldname, IsIdentity, DefValue,
        /// fieldType). It is null until the first Read, Save or Insert fills it, then reused for
        /// the life of the instance, so later metadata changes are not seen.
        /// </summary>
        private System.Data.DataTable TblCol = null;
        private void LoadTblCol(SQLiteConnection conn)
        {
            // Runs on the caller's connection, so it uses the password already applied there; the
            // table name is bound as a parameter.
            TblCol = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, "select * from def_tables where tblname=@tblname", new SQLiteParameter[] { new SQLiteParameter("@tblname", TableName) });
        }
        private static string AddParam(List<SQLiteParameter> parms, object value)
        {
            string name = "@p" + parms.Count;
            parms.Add(new SQLiteParameter(name, Convert.ToString(value)));
            return name;
        }
        #region read
        /// <summary>
        /// 用对象初始化表单
        /// </summary>
        /// <param name="where">条件</param>
        /// <returns></returns>
        public bool Read(string where)
        {
            if (String.IsNullOrEmpty(TableName))
            {
                throw new Exception("TableName Is Null");
            }
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                // The password is set on the connection before the helper runs any command on it.
                if (SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                if (TblCol == null)
                {
                    LoadTblCol(conn);
                }
                // Only the first matching row is used; when nothing matches, the controls keep
                // their current values and the method still returns true.
                SQLiteDataReader reader = SQLiteHelper.ExecuteReader(conn, CommandType.Text, "select * from " + TableName + "  where " + where);
                if (reader.Read())
                {
                    String colname;
                    Control ctltmp;
                    // Walks the metadata rows, not the reader's columns, so any Fieldname that has
                    // a matching control must also be a column of the selected row, because
                    // reader[colname] is looked up by name.
                    for (int i = 0; i < TblCol.Rows.Count; i++)
                    {
                        colname = TblCol.Rows[i]["Fieldname"].ToString();
                        if ((ctltmp = tagForm.FindControl(colname)) != null)
                        {
                            // Dispatch uses the exact runtime type name, so a subclass of a listed
                            // control falls to the default branch and is left unset.
                            switch (ctltmp.GetType().Name)
                            {
                                case "TextBox":
                                    // TextBox and Label receive the column's string form; a NULL
                                    // column gives an empty string.
                                    ctltmp.GetType().GetProperty("Text").SetValue(ctltmp, reader[colname].ToString(), null);
                                    break;
                                case "Label":
                                    ctltmp.GetType().GetProperty("Text").SetValue(ctltmp, reader[colname].ToString(), null);
                                    break;
                                // A flag column drives a pair of radio buttons. The control named
                                // after the column is checked only when the value read is the
                                // boolean true, and a partner named with the suffix 1 (Flag and
                                // Flag1) must exist and gets the opposite state.
                                case "RadioButton":
                                    ((RadioButton)ctltmp).Checked = reader[colname].Equals(true);
                                    ((RadioButton)tagForm.FindControl(colname + "1")).Checked = !reader[colname].Equals(true);
                                    break;
                                case "CheckBox":
                                    ((CheckBox)ctltmp).Checked = reader[colname].Equals(true);
                                    break;
                                // The editor user control is filled through its InnerText property
                                // by reflection.
                                case "controls_editor_ascx":
                                    ctltmp.GetType().GetProperty("InnerText").SetValue(ctltmp, reader[colname].ToString(), null);
                                    break;
                                case "DropDownList":
                                    DropDownList ddl = (DropDownList)ctltmp;
                                    // When no item has the stored value, FindByValue yields null,
                                    // IndexOf gives -1 and the list ends up with no selection.
                                    ddl.SelectedIndex = ddl.Items.IndexOf(ddl.Items.FindByValue(reader[colname].ToString()));
                                    break;
                                case "HtmlTextArea":
                                    HtmlTextArea txta = (HtmlTextArea)ctltmp;
                                    txta.Value = reader[colname].ToString();
                                    break;
                                case "HtmlInputHidden":
                                    HtmlInputHidden inputH = (HtmlInputHidden)ctltmp;
                                    inputH.Value = reader[colname].ToString();
                                    break;
                                default:
                                    break;

                            }
                        }
                    }
                }
                // Closes the reader before the using block disposes the connection.
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return true;
        }
        #endregion
        #region save
        /// <summary>
        /// 用对象更新数据
        /// </summary>
        /// <param name="where">条件</param>
        public bool Save(string where)
        {
            if (String.IsNullOrEmpty(TableName))
            {
                throw new Exception("TableName Is Null");
            }
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                if (SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                if (TblCol == null)
                {
                    LoadTblCol(conn);
                }
                String colname;
                Control ctltmp;
                StringBuilder sb = new StringBuilder();
                List<SQLiteParameter> parms = new List<SQLiteParameter>();
                // Builds one assignment per qualifying column, each followed by a comma that is
                // trimmed after the loop.
                sb.Append("update " + TableName + " set ");
                // Only the TextBox branch sets val and reaches the shared code after the switch;
                // every other branch ends with continue.
                object val = null;
                for (int i = 0; i < TblCol.Rows.Count; i++)
                {
                    // Identity columns are skipped, so the key is left to the database.
                    if (!TblCol.Rows[i]["IsIdentity"].Equals(true))
                    {
                        colname = TblCol.Rows[i]["Fieldname"].ToString();
                        if ((ctltmp = tagForm.FindControl(colname)) != null)
                        {
                            // A control is written only if it is visible and, when it has an
                            // Enabled property, enabled; a hidden or disabled control leaves the
                            // stored value untouched.
                            if ((ctltmp.GetType().GetProperty("Enabled") == null || !ctltmp.GetType().GetProperty("Enabled").GetValue(ctltmp, null).Equals(false)) && !ctltmp.GetType().GetProperty("Visible").GetValue(ctltmp, null).Equals(false))
                            {
                                switch (ctltmp.GetType().Name)
                                {
                                    case "TextBox":
                                        val = ctltmp.GetType().GetProperty("Text").GetValue(ctltmp, null);
                                        break;
                                    case "RadioButton":
                                        // Radio buttons and check boxes become a literal 1 or 0 in
                                        // the SQL text instead of parameters; unlike Read, the
                                        // paired radio button is not consulted.
                                        sb.AppendFormat("{0}={1},", colname, ((RadioButton)ctltmp).Checked ? 1 : 0);
                                        continue;
                                    case "CheckBox":
                                        sb.AppendFormat("{0}={1},", colname, ((CheckBox)ctltmp).Checked ? 1 : 0);
                                        continue;
                                    case "controls_editor_ascx":
                                        // The editor fills two columns: the raw text in the column
                                        // itself and the Ubb.Decode output in the column with the
                                        // suffix html, so a column Body also needs Bodyhtml in the
                                        // table.
                                        sb.AppendFormat("[{0}]={1},", colname, AddParam(parms, ctltmp.GetType().GetProperty("InnerText").GetValue(ctltmp, null)));
                                        // When a codetype drop-down exists and an item after the
                                        // first is selected, its value is passed to Ubb.Decode;
                                        // otherwise the one-argument overload is used.
                                        if (tagForm.FindControl("codetype") != null && ((DropDownList)tagForm.FindControl("codetype")).SelectedIndex > 0)
                                        {
                                            sb.AppendFormat("[{0}html]={1},", colname, AddParam(parms, Ubb.Decode(ctltmp.GetType().GetProperty("InnerText").GetValue(ctltmp, null).ToString(), ((DropDownList)tagForm.FindControl("codetype")).SelectedValue)));
                                        }
                                        else
                                        {
                                            sb.AppendFormat("[{0}html]={1},", colname, AddParam(parms, Ubb.Decode(ctltmp.GetType().GetProperty("InnerText").GetValue(ctltmp, null).ToString())));
                                        }
                                        continue;
                                    case "DropDownList":
                                        sb.AppendFormat("[{0}]={1},", colname, AddParam(parms, ((DropDownList)ctltmp).SelectedValue));
                                        continue;
                                    case "HiddenField":
                                        sb.AppendFormat("[{0}]={1},", colname, AddParam(parms, ((HiddenField)ctltmp).Value));
                                        continue;
                                    case "HtmlTextArea":
                                        // The text area and hidden input take their value from the
                                        // posted form field named after the column plus editor,
                                        // not from the control itself, with single quotes turned
                                        // into backticks.
                                        sb.AppendFormat("[{0}]={1},", colname, AddParam(parms, HttpContext.Current.Request.Form[colname + "editor"].Replace('\'', '`')));
                                        continue;
                                    case "HtmlInputHidden":
                                        sb.AppendFormat("[{0}]={1},", colname, AddParam(parms, HttpContext.Current.Request.Form[colname + "editor"].Replace('\'', '`')));
                                        continue;
                                    default:
                                        continue;

                                }

                                // A non-empty TextBox value is bound with single quotes swapped
                                // for backticks, so a'b is stored as a`b.
                                if (val != null && !val.Equals(""))
                                {
                                    sb.AppendFormat("[{0}]={1},", colname, AddParam(parms, val.ToString().Replace('\'', '`')));
                                }
                                else
                                {
                                    // An empty TextBox falls back to the column's DefValue; with
                                    // no default the column is left out of the statement and keeps
                                    // its current value.
                                    if (TblCol.Rows[i]["DefValue"] != DBNull.Value)
                                    {
                                        // For datetime columns DefValue is placed into the SQL
                                        // text as written, so it can be an SQL expression that
                                        // SQLite evaluates; other defaults are bound as
                                        // parameters.
                                        if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                        {
                                            sb.AppendFormat("[{0}]={1},", colname, TblCol.Rows[i]["DefValue"]);
                                            continue;
                                        }
                                        sb.AppendFormat("[{0}]={1},", colname, AddParam(parms, TblCol.Rows[i]["DefValue"]));
                                    }
                                }
                            }
                        }
                    }
                }
                // Trims the comma after the last assignment. Example, in def_tables row order: a
                // TextBox Title holding a'b and a checked CheckBox Top give update T set
                // [Title]=@p0,Top=1 where ..., with @p0 bound to a`b.
                sb.Remove(sb.Length - 1, 1);
                sb.Append(" where " + where);
                // Parameters are passed in the order AddParam created them, which matches their
                // @pN names.
                SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, sb.ToString(), parms.ToArray());
            }
            return true;
        }
        #endregion
        #region insert
        /// <summary>
        /// 用表单数据增加记录
        /// </summary>
        public bool Insert()
        {
            if (String.IsNullOrEmpty(TableName))
            {
                throw new Exception("TableName Is Null");
            }
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                if (SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                if (TblCol == null)
                {
                    LoadTblCol(conn);
                }
                String colname;
                Control ctltmp;
                // Column names and values are built in parallel; each branch appends to both or to
                // neither, keeping the two lists the same length and order.
                StringBuilder sbCol = new StringBuilder(),
                              sbVal = new StringBuilder();
                List<SQLiteParameter> parms = new List<SQLiteParameter>();
                object val = null;
                // Unlike Save, Insert checks only Visible, so a disabled control still contributes
                // its value.
                for (int i = 0; i < TblCol.Rows.Count; i++)
                {
                    if (!TblCol.Rows[i]["IsIdentity"].Equals(true))
                    {
                        colname = TblCol.Rows[i]["Fieldname"].ToString();
                        if ((ctltmp = tagForm.FindControl(colname)) != null && !ctltmp.GetType().GetProperty("Visible").GetValue(ctltmp, null).Equals(false))
                        {
                            switch (ctltmp.GetType().Name)
                            {
                                case "TextBox":
                                    val = ((TextBox)ctltmp).Text;
                                    // Same rules as Save: non-empty text is bound with quotes
                                    // swapped, an empty box falls back to DefValue, and with no
                                    // default the column is omitted so the table's own default
                                    // applies.
                                    if (val != null && !val.Equals(""))
                                    {
                                        sbCol.AppendFormat("[{0}],", colname);
                                        sbVal.AppendFormat("{0},", AddParam(parms, val.ToString().Replace('\'', '`')));
                                    }
                                    else
                                    {
                                        if (TblCol.Rows[i]["DefValue"] != DBNull.Value)
                                        {
                                            if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                            {
                                                sbCol.AppendFormat("[{0}],", colname);
                                                sbVal.AppendFormat("{0},", TblCol.Rows[i]["DefValue"]);
                                            }
                                            else
                                            {
                                                sbCol.AppendFormat("[{0}],", colname);
                                                sbVal.AppendFormat("{0},", AddParam(parms, TblCol.Rows[i]["DefValue"]));
                                            }
                                        }
                                    }
                                    break;
                                case "RadioButton":
                                    sbCol.AppendFormat("{0},", colname);
                                    sbVal.AppendFormat("{0},", ((RadioButton)ctltmp).Checked ? 1 : 0);
                                    break;
                                case "CheckBox":
                                    sbCol.AppendFormat("{0},", colname);
                                    sbVal.AppendFormat("{0},", ((CheckBox)ctltmp).Checked ? 1 : 0);
                                    break;
                                case "controls_editor_ascx":
                                    sbCol.AppendFormat("[{0}],", colname);
                                    sbVal.AppendFormat("{0},", AddParam(parms, ctltmp.GetType().GetProperty("InnerText").GetValue(ctltmp, null)));

                                    // Adds the html companion column, filled by Ubb.Decode with
                                    // the codetype choice when an item beyond the first is
                                    // selected.
                                    sbCol.AppendFormat("[{0}html],", colname);
                                    if (tagForm.FindControl("codetype") != null && ((DropDownList)tagForm.FindControl("codetype")).SelectedIndex > 0)
                                    {
                                        sbVal.AppendFormat("{0},", AddParam(parms, Ubb.Decode(ctltmp.GetType().GetProperty("InnerText").GetValue(ctltmp, null).ToString(), ((DropDownList)tagForm.FindControl("codetype")).SelectedValue)));
                                    }
                                    else
                                    {
                                        sbVal.AppendFormat("{0},", AddParam(parms, Ubb.Decode(ctltmp.GetType().GetProperty("InnerText").GetValue(ctltmp, null).ToString())));
                                    }
                                    break;
                                case "DropDownList":
                                    sbCol.AppendFormat("[{0}],", colname);
                                    sbVal.AppendFormat("{0},", AddParam(parms, ((DropDownList)ctltmp).SelectedValue));
                                    break;
                                case "HiddenField":
                                    sbCol.AppendFormat("[{0}],", colname);
                                    sbVal.AppendFormat("{0},", AddParam(parms, ((HiddenField)ctltmp).Value));
                                    break;
                                case "HtmlTextArea":
                                    sbCol.AppendFormat("[{0}],", colname);
                                    sbVal.AppendFormat("{0},", AddParam(parms, HttpContext.Current.Request.Form[colname + "editor"].Replace('\'', '`')));
                                    break;
                                case "HtmlInputHidden":
                                    sbCol.AppendFormat("[{0}],", colname);
                                    sbVal.AppendFormat("{0},", AddParam(parms, HttpContext.Current.Request.Form[colname + "editor"].Replace('\'', '`')));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                // Drops the trailing commas. Example: a TextBox Title and a checked CheckBox Top
                // give insert into T ( [Title],Top) values(@p0,1).
                sbCol.Remove(sbCol.Length - 1, 1);
                sbVal.Remove(sbVal.Length - 1, 1);
                string strSql = "insert into " + TableName + " ( " + sbCol.ToString() + ") values(" + sbVal.ToString() + ")";
                SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, strSql, parms.ToArray());
            }
            return true;
        }
        #endregion

        #region delete
        ///<summary>删除指定条记录</summary>
        public bool Delete(string where)
        {
            if (String.IsNullOrEmpty(TableName))
            {
                throw new Exception("TableName Is Null");
            }
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                
                if (SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                // Delete needs no column metadata, so it does not load TblCol; every row matching
                // the where text is removed.
                SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "delete  from " + TableName + "  where " + where);
            }
            return true;
        }
        #endregion
        /// <summary>
        /// 默认取表名+Id
        /// </summary>
        public Int32 GenID()
        {
            // Uses the column named Id in this instance's table.
            return GenID(TableName, "Id");
        }
        public Int32 GenID(String pkey)
        {
            return GenID(TableName, pkey);
        }
        /// <summary>
        /// Computes one more than the largest value of pkey in tblname. Nothing is reserved, so the
        /// number is only a proposal until a row with it is inserted.
        /// </summary>
        public Int32 GenID(String tblname, String pkey)
        {

            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                if (SQLiteHelper.usePwd)
                {
                    conn.SetPassword(SQLiteHelper.dbpwd);
                }
                Object result = SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select max(" + pkey + ")+1 from " + tblname);
                // On an empty table MAX is NULL, NULL+1 stays NULL, and the method returns 1; when
                // the largest key is 41 it returns 42.
                if (result == null || result == DBNull.Value) return 1;
                else
                {
                    // A result above Int32.MaxValue makes Convert.ToInt32 throw an
                    // OverflowException.
                    return Convert.ToInt32(result);
                }
            }
        }
    }
}
