/*
 * Binds an ASP.NET form to one database table through OleDb: the table name comes from a
 * TableAttribute on the page type, and the column list comes from the Def_Tables rows whose
 * tblname matches it, loaded once per instance and reused. Read fills the form's controls from the
 * first row matching a where clause the caller supplies, Save builds an UPDATE and Insert an
 * INSERT from those controls, and Delete removes rows; each opens its own connection. For each
 * column, the control whose ID equals the Fieldname is found with FindControl, and the control's
 * runtime type name decides how its value is read or written. Values enter the SQL either as '?'
 * placeholders with OleDbParameter objects added in the same order, or as literals quoted into the
 * text. Read, Save, Insert and Delete report failure by logging the exception, setting ErrDesc and
 * returning false instead of throwing. GenID returns one more than the current maximum of a key
 * column.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Reflection;
using System.Data.OleDb;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI;
using Utility.UBB;

namespace Utility.FrameW
{
    public class DBDOF_Ole
    {
        /// <summary>
        /// Taken from OleHelper.ConnectionString when the object is created; as a public field, it
        /// can be changed before any method runs to point this instance at another database.
        /// </summary>
        public string ConnectionString = OleHelper.ConnectionString;
        /// <summary>
        /// Reused across calls and reset at the start of Save and Insert; it holds the SET list for
        /// Save and the column list for Insert, so calls on one instance must not overlap.
        /// </summary>
        StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Holds the VALUES list built by Insert, kept in step with sb item by item.
        /// </summary>
        StringBuilder sbVal = new StringBuilder();
        Type uType;
        /// <summary>
        /// Stays null when the page type has no TableAttribute; Read, Save, Insert and Delete then
        /// throw internally and return false.
        /// </summary>
        string TableName;
        /// <summary>
        /// Form searched by column name for the controls to fill or read.
        /// </summary>
        HtmlForm tagForm;
        /// <summary>
        /// Set only by GenID on failure; the other methods log their exceptions instead.
        /// </summary>
        public Exception Ex;
        /// <summary>
        /// Message of the last failure; a later successful call does not clear it.
        /// </summary>
        public string ErrDesc;
        /// <summary>
        /// Column definitions for the table, one row per column, read for Fieldname, IsIdentity,
        /// DefValue and fieldType; loaded by the first Read, Save or Insert and kept afterwards.
        /// </summary>
        DataTable TblCol;
        /// <summary>
        /// The TableAttribute is read from pageType, not from the form, so the page class must
        /// carry the table name.
        /// </summary>
        public DBDOF_Ole(HtmlForm page, Type pageType)
        {
            tagForm = page;
            uType = pageType;
            TableAttribute ta = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));
            if (ta != null) { TableName = ta.TableName; }
        }
        private void LoadTblCol(OleDbConnection conn)
        {
            // The table name is placed inside quotes in the query text; a table with no Def_Tables
            // rows gives an empty TblCol, so the column loops below do nothing.
            TblCol = OleHelper.ExecuteDataTable(conn, CommandType.Text, "select * from Def_Tables where tblname='" + TableName + "'");
        }
        #region[基本操作]
        /// <summary>
        /// The where argument is appended verbatim after "where", so it must be a complete
        /// condition such as Id=5; only the first matching row is used, and when nothing matches
        /// the controls stay unchanged and the result is still true.
        /// </summary>
        public bool Read(string where)
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }
                using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    // The reader runs on the same connection that loaded TblCol and is closed
                    // below, before the using block disposes the connection.
                    OleDbDataReader rd = OleHelper.ExecuteReader(conn, CommandType.Text, "select * from " + TableName + "  where " + where);
                    if (rd.Read())
                    {
                        string fieldName;
                        Control ctr;
                        // The loop walks the column definitions, not the reader's fields, so a
                        // listed column that has a matching control but is absent from the table
                        // makes rd[fieldName] throw and the whole Read return false.
                        for (int i = 0; i < TblCol.Rows.Count; i++)
                        {
                            fieldName = TblCol.Rows[i]["Fieldname"].ToString();
                            ctr = tagForm.FindControl(fieldName);
                            if (ctr != null)
                            {
                                // Dispatch is on the exact runtime type name, so a subclass of
                                // TextBox, or any type not listed, falls to the default branch and
                                // is left alone.
                                switch (ctr.GetType().Name)
                                {
                                    case "TextBox":
                                        // Text is set through reflection; a DBNull value becomes
                                        // an empty string through ToString.
                                        ctr.GetType().GetProperty("Text").SetValue(ctr, rd[fieldName].ToString(), null);
                                        continue;
                                    case "Label":
                                        ctr.GetType().GetProperty("Text").SetValue(ctr, rd[fieldName].ToString(), null);
                                        continue;
                                    // A boolean field drives a pair of radio buttons: the one
                                    // named after the field is checked when the value is true, and
                                    // the one whose ID adds "1" is checked otherwise. The value
                                    // must be a boxed bool, since an integer 1 does not equal true
                                    // and counts as false. If the partner button is missing, the
                                    // cast yields null and setting Checked throws.
                                    case "RadioButton":
                                        (ctr as RadioButton).Checked = rd[fieldName].Equals(true);
                                        (tagForm.FindControl(fieldName + "1") as RadioButton).Checked = !rd[fieldName].Equals(true);
                                        continue;
                                    case "CheckBox":
                                        (ctr as CheckBox).Checked = rd[fieldName].Equals(true);
                                        continue;
                                    // Matched by type name; the value is written to an InnerText
                                    // property found by reflection, so that type must expose a
                                    // public settable InnerText.
                                    case "controls_editor_ascx":
                                        ctr.GetType().GetProperty("InnerText").SetValue(ctr, rd[fieldName].ToString(), null);
                                        continue;
                                    case "DropDownList":
                                        DropDownList ddl = (ctr as DropDownList);
                                        // FindByValue returns null when no item has the stored
                                        // value; IndexOf then gives -1, and a SelectedIndex of -1
                                        // clears the selection.
                                        ddl.SelectedIndex = ddl.Items.IndexOf(ddl.Items.FindByValue(rd[fieldName].ToString()));
                                        continue;
                                    case "HtmlTextArea":
                                        HtmlTextArea htr = (ctr as HtmlTextArea);
                                        htr.Value = rd[fieldName].ToString();
                                        continue;
                                    case "HtmlInputHidden":
                                        HtmlInputHidden hidd = (ctr as HtmlInputHidden);
                                        hidd.Value = rd[fieldName].ToString();
                                        continue;
                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                    // The reader is closed whether or not a row was found, before the connection
                    // is disposed.
                    if (!rd.IsClosed)
                    {
                        rd.Close();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including the missing table name, is logged through
                // ErrorHandler.ErrTarget and becomes a false result with ErrDesc set.
                ErrorHandler.ErrTarget.SaveExceptionToLog(e);
                ErrDesc = "DBDOA.Read读取数据出错";
                return false;
            }
        }
        /// <summary>
        /// Builds one UPDATE over each non-identity column that has a visible, enabled control, and
        /// applies it to the rows matching where, which is appended unchanged.
        /// </summary>
        public bool Save(string where)
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }
                using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    // The builder is an instance field that still holds the text of the previous
                    // Save or Insert, so it must be emptied first.
                    sb.Length = 0;
                    sb.Append("update " + TableName + " set ");
                    // OleDb binds '?' placeholders by position, so each parameter is added at the
                    // point its '?' is appended; the names given do not affect the matching.
                    List<OleDbParameter> parms = new List<OleDbParameter>();
                    string fieldName;
                    Control ctr;
                    object tmp = null;
                    for (int i = 0; i < TblCol.Rows.Count; i++)
                    {
                        // Columns flagged IsIdentity in Def_Tables are left out of the SET list.
                        if (!TblCol.Rows[i]["IsIdentity"].Equals(true))
                        {
                            fieldName = TblCol.Rows[i]["Fieldname"].ToString();
                            ctr = tagForm.FindControl(fieldName);
                            if (ctr != null)
                            {
                                // A disabled control, when its type has an Enabled property, or a
                                // hidden control leaves its column out of the UPDATE, so the
                                // stored value is kept.
                                if (ctr.GetType().GetProperty("Enabled") != null && ctr.GetType().GetProperty("Enabled").GetValue(ctr, null).Equals(false))
                                {
                                    continue;
                                }
                                if (ctr.GetType().GetProperty("Visible").GetValue(ctr, null).Equals(false))
                                {
                                    continue;
                                }
                                switch (ctr.GetType().Name)
                                {
                                    case "TextBox":
                                        // An empty TextBox leaves the column out unless Def_Tables
                                        // gives a DefValue. A datetime default is written into the
                                        // SQL text as it is, so it must already be a valid
                                        // expression; other defaults are sent as a string
                                        // parameter.
                                        tmp = ctr.GetType().GetProperty("Text").GetValue(ctr, null);
                                        if (tmp == null || tmp.Equals(""))
                                        {
                                            if (TblCol.Rows[i]["DefValue"] != DBNull.Value)
                                            {
                                                if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                                {
                                                    sb.AppendFormat("[{0}]={1},", fieldName, TblCol.Rows[i]["DefValue"]);
                                                }
                                                else
                                                {
                                                    sb.AppendFormat("[{0}]=?,", fieldName);
                                                    parms.Add(new OleDbParameter(fieldName, Convert.ToString(TblCol.Rows[i]["DefValue"])));
                                                }
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            // Non-empty text is quoted into the SQL instead of
                                            // being passed as a parameter. Single quotes become
                                            // backticks, so it's is stored as it`s. Datetime
                                            // values have any # removed and are then wrapped in #,
                                            // so x#y becomes #xy#.
                                            if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                            {
                                                sb.AppendFormat("[{0}]=#{1}#,", fieldName, tmp.ToString().Replace('\'', '`').Replace("#", ""));
                                            }
                                            else
                                            {
                                                sb.AppendFormat("[{0}]='{1}',", fieldName, tmp.ToString().Replace('\'', '`'));
                                            }
                                            continue;
                                        }
                                    case "RadioButton":
                                        // Radio buttons and checkboxes are written as the literal
                                        // 1 or 0; only the button named after the field is read.
                                        sb.AppendFormat("[{0}]={1},", fieldName, (ctr as RadioButton).Checked ? 1 : 0);
                                        continue;
                                    case "CheckBox":
                                        sb.AppendFormat("[{0}]={1},", fieldName, (ctr as CheckBox).Checked ? 1 : 0);
                                        continue;
                                    // The editor writes two columns: its raw InnerText to the
                                    // field, and the result of Ubb.Decode to a column named after
                                    // the field with "html" appended, so the table needs both.
                                    case "controls_editor_ascx":
                                        sb.AppendFormat("[{0}]=?,", fieldName);
                                        parms.Add(new OleDbParameter(fieldName, Convert.ToString(ctr.GetType().GetProperty("InnerText").GetValue(ctr, null))));
                                        // When the form has a "codetype" DropDownList with an item
                                        // past the first selected, its SelectedValue is passed to
                                        // Ubb.Decode as a second argument; otherwise the
                                        // one-argument overload is used.
                                        if (tagForm.FindControl("codetype") != null && (tagForm.FindControl("codetype") as DropDownList).SelectedIndex > 0)
                                        {
                                            sb.AppendFormat("[{0}html]=?,", fieldName);
                                            parms.Add(new OleDbParameter(fieldName + "html", Utility.UBB.Ubb.Decode(
                                                ctr.GetType().GetProperty("InnerText").GetValue(ctr, null).ToString(), (tagForm.FindControl("codetype") as DropDownList).SelectedValue)
                                                ));
                                        }
                                        else
                                        {
                                            sb.AppendFormat("[{0}html]=?,", fieldName);
                                            parms.Add(new OleDbParameter(fieldName + "html", Utility.UBB.Ubb.Decode(
                                                ctr.GetType().GetProperty("InnerText").GetValue(ctr, null).ToString())
                                                ));
                                        }
                                        continue;
                                    case "DropDownList":
                                        // DropDownList and HiddenField values always go through
                                        // parameters, so they are written even when empty.
                                        sb.AppendFormat("[{0}]=?,", fieldName);
                                        parms.Add(new OleDbParameter(fieldName, (ctr as DropDownList).SelectedValue));
                                        continue;
                                    case "HiddenField":
                                        sb.AppendFormat("[{0}]=?,", fieldName);
                                        parms.Add(new OleDbParameter(fieldName, (ctr as HiddenField).Value));
                                        continue;
                                    case "HtmlTextArea":
                                        // The value is read from the posted form field named after
                                        // the field with "editor" appended, not from the control.
                                        // It is quoted with single quotes turned into backticks.
                                        // If that field was not posted, Form returns null, Replace
                                        // throws, and the save fails.
                                        sb.AppendFormat("[{0}]='{1}',", fieldName, HttpContext.Current.Request.Form[fieldName + "editor"].Replace('\'', '`'));
                                        continue;
                                    case "HtmlInputHidden":
                                        sb.AppendFormat("[{0}]='{1}',", fieldName, HttpContext.Current.Request.Form[fieldName + "editor"].Replace('\'', '`'));
                                        continue;
                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                    // Removes the trailing comma left by the last SET item; when no column was
                    // added, it removes the space after "set" instead.
                    sb.Remove(sb.Length - 1, 1);
                    // An empty where leaves the statement ending in "where ", which the database
                    // rejects, so no rows are changed.
                    sb.Append(" where " + where);
                    OleHelper.ExecuteNonQuery(conn, CommandType.Text, sb.ToString(), parms.ToArray());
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
        /// Builds a column list in sb and a matching value list in sbVal, then runs one INSERT.
        /// Unlike Save, it ignores Enabled and skips only invisible controls, and it takes no where
        /// clause.
        /// </summary>
        public bool Insert()
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }
                using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    sb.Length = 0;
                    // Save does not touch sbVal, so it may still hold the values of the previous
                    // Insert.
                    sbVal.Length = 0;
                    List<OleDbParameter> parms = new List<OleDbParameter>();
                    string fieldName;
                    Control ctr;
                    object tmp = null;
                    for (int i = 0; i < TblCol.Rows.Count; i++)
                    {
                        if (!TblCol.Rows[i]["IsIdentity"].Equals(true))
                        {
                            fieldName = TblCol.Rows[i]["Fieldname"].ToString();
                            ctr = tagForm.FindControl(fieldName);
                            if (ctr != null)
                            {
                                if (ctr.GetType().GetProperty("Visible").GetValue(ctr, null).Equals(false))
                                {
                                    continue;
                                }
                                switch (ctr.GetType().Name)
                                {
                                    case "TextBox":
                                        // Same default and quoting rules as in Save, but names and
                                        // values go to separate builders that must stay in step:
                                        // each branch appends exactly one name and one value.
                                        tmp = (ctr as TextBox).Text;
                                        if (tmp == null || tmp.Equals(""))
                                        {
                                            if (TblCol.Rows[i]["DefValue"] != DBNull.Value)
                                            {
                                                if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                                {
                                                    sb.AppendFormat("[{0}],", fieldName);
                                                    sbVal.AppendFormat("{0},", TblCol.Rows[i]["DefValue"]);
                                                }
                                                else
                                                {
                                                    sb.AppendFormat("[{0}],", fieldName);
                                                    sbVal.Append("?,");
                                                    parms.Add(new OleDbParameter(fieldName, Convert.ToString(TblCol.Rows[i]["DefValue"])));
                                                }
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                            {
                                                sb.AppendFormat("[{0}],", fieldName);
                                                sbVal.AppendFormat("#{0}#,", tmp.ToString().Replace('\'', '`').Replace("#", ""));
                                            }
                                            else
                                            {
                                                sb.AppendFormat("[{0}],", fieldName);
                                                sbVal.AppendFormat("'{0}',", tmp.ToString().Replace('\'', '`'));
                                            }
                                            continue;
                                        }
                                    case "RadioButton":
                                        sb.AppendFormat("{0},", fieldName);
                                        sbVal.AppendFormat("{0},", (ctr as RadioButton).Checked ? 1 : 0);
                                        continue;
                                    case "CheckBox":
                                        sb.AppendFormat("{0},", fieldName);
                                        sbVal.AppendFormat("{0},", (ctr as CheckBox).Checked ? 1 : 0);
                                        continue;
                                    case "controls_editor_ascx":
                                        sb.AppendFormat("[{0}],", fieldName);
                                        sbVal.Append("?,");
                                        parms.Add(new OleDbParameter(fieldName, Convert.ToString(ctr.GetType().GetProperty("InnerText").GetValue(ctr, null))));
                                        // The html column name is appended before the branch, and
                                        // each branch adds exactly one value, which keeps the two
                                        // lists aligned.
                                        sb.AppendFormat("[{0}html],", fieldName);
                                        if (tagForm.FindControl("codetype") != null && (tagForm.FindControl("codetype") as DropDownList).SelectedIndex > 0)
                                        {
                                            sbVal.Append("?,");
                                            parms.Add(new OleDbParameter(fieldName + "html", Utility.UBB.Ubb.Decode(ctr.GetType().GetProperty("InnerText").GetValue(ctr, null).ToString(), (tagForm.FindControl("codetype") as DropDownList).SelectedValue)
                                                ));
                                        }
                                        else
                                        {
                                            sbVal.Append("?,");
                                            parms.Add(new OleDbParameter(fieldName + "html", Utility.UBB.Ubb.Decode(ctr.GetType().GetProperty("InnerText").GetValue(ctr, null).ToString())
                                                ));
                                        }
                                        continue;
                                    case "DropDownList":
                                        sb.AppendFormat("[{0}],", fieldName);
                                        sbVal.Append("?,");
                                        parms.Add(new OleDbParameter(fieldName, (ctr as DropDownList).SelectedValue));
                                        continue;
                                    case "HiddenField":
                                        sb.AppendFormat("[{0}],", fieldName);
                                        sbVal.Append("?,");
                                        parms.Add(new OleDbParameter(fieldName, (ctr as HiddenField).Value));
                                        continue;
                                    case "HtmlTextArea":
                                        sb.AppendFormat("[{0}],", fieldName);
                                        sbVal.AppendFormat("'{0}',", HttpContext.Current.Request.Form[fieldName + "editor"].Replace('\'', '`'));
                                        continue;
                                    case "HtmlInputHidden":
                                        sb.AppendFormat("[{0}],", fieldName);
                                        sbVal.AppendFormat("'{0}',", HttpContext.Current.Request.Form[fieldName + "editor"].Replace('\'', '`'));
                                        continue;
                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                    // Both lists lose their trailing comma, giving a statement such as insert into
                    // T ( [a],[b]) values(?,'x').
                    sb.Remove(sb.Length - 1, 1);
                    sbVal.Remove(sbVal.Length - 1, 1);
                    string sql = "insert into " + TableName + " ( " + sb.ToString() + ") values(" + sbVal.ToString() + ")";
                    OleHelper.ExecuteNonQuery(conn, CommandType.Text, sql, parms.ToArray());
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
        /// Removes each row matching where on a fresh connection; it does not use TblCol, so it
        /// never loads Def_Tables.
        /// </summary>
        public bool Delete(string where)
        {
            try
            {
                if (string.IsNullOrEmpty(TableName))
                {
                    throw new Exception("TableName Is Null");
                }
                using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                {
                    OleHelper.ExecuteNonQuery(conn, CommandType.Text, "delete  from " + TableName + "  where " + where);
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
        #endregion
        #region[GenID]
        /// <summary>
        /// Uses the column named Id of this instance's table.
        /// </summary>
        public int GenID()
        {
            return GenID(this.TableName, "Id");
        }
        public int GenID(string pkey)
        {
            return GenID(this.TableName, pkey);
        }
        /// <summary>
        /// Reads max(pkey)+1 from the table; for example, with keys 3 and 7 the result is 8. An
        /// empty table makes max NULL, so the scalar is DBNull and 1 is returned.
        /// </summary>
        public int GenID(string tblname, string pkey)
        {
            try
            {
                using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                {
                    object result = OleHelper.ExecuteScalar(conn, CommandType.Text, "select max(" + pkey + ")+1 from " + tblname);
                    if (result == null || result == DBNull.Value)
                    {
                        return 1;
                    }
                    else
                    {
                        return Convert.ToInt32(result);
                    }
                }
            }
            catch (Exception e)
            {
                // On failure, the exception is kept in Ex instead of being logged, and 0 is
                // returned.
                this.Ex = e;
                this.ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }
        #endregion
    }
}
