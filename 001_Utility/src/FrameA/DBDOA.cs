/*
 * Copies one database row into the named controls of a Windows Forms form and writes those
 * controls back as UPDATE or INSERT statements. The table name comes from a TableAttribute on the
 * form's type. The column list comes from Def_Tables rows (Fieldname, IsIdentity, DefValue,
 * fieldType); it is loaded on the first Read, Save or Insert and cached in TblCol for the
 * instance's lifetime. A column is bound only when a direct child control of the form has a Name
 * equal to the field name, and the control's runtime type name picks the conversion. Failures come
 * back as false with ErrDesc set, except GenID, which stores the exception in Ex and returns 0.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Utility.DB;
using System.Text;
using System.Reflection;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Utility.FrameA
{
    public class DBDOA
    {
        private Type uType;
        private String TableName;
        private Form tagForm;

        /// <summary>
        /// Set only by GenID. The other methods log their exception instead and leave this field
        /// untouched.
        /// </summary>
        public Exception Ex;
        /// <summary>
        /// Holds a fixed message for the last failure and is never cleared on success, so check the
        /// return value first.
        /// </summary>
        public string ErrDesc;

        /// <summary>
        /// Def_Tables rows for TableName. This is null until the first LoadTblCol and is then
        /// reused, so later changes to the table definition are not seen by this instance.
        /// </summary>
        private DataTable TblCol;        
        public DBDOA(Form form)
        {
            this.tagForm = form;
            this.uType = form.GetType();
            // If the form type has no TableAttribute, TableName stays null, and Read, Save, Insert
            // and Delete then fail with "TableName Is Null".
            TableAttribute t = (TableAttribute)Attribute.GetCustomAttribute(uType, typeof(TableAttribute));
            if (t != null)
            {
                this.TableName = t.TableName;
            }
        }
        /// <summary>
        /// Uses the caller's connection, so the column lookup and the data statement share one
        /// using block.
        /// </summary>
        private void LoadTblCol(SqlConnection conn)
        {
            TblCol = SqlHelper.ExecuteDataTable(conn,
               CommandType.Text, "select * from Def_Tables where tblname=@tblname",
               new SqlParameter[] { new SqlParameter("@tblname", TableName) });
        }

        /// <summary>
        /// 读取指定数据
        /// </summary>
        /// <param name="where">where条件</param>
        /// <returns>是否成功读取</returns>
        public bool Read(string where)
        {
            try
            {
                if (string.IsNullOrEmpty(this.TableName))
                {
                    throw new Exception("TableName Is Null");
                }
                using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }

                    SqlDataReader dr;
                    dr = SqlHelper.ExecuteReader(conn,
                        CommandType.Text, "select top 1 * from " + this.TableName + "  where " + where);
                    // With no matching row, the controls keep their current values and Read still
                    // returns true.
                    if (dr.Read())
                    {
                        string fieldName;
                        Control tempCtrl;
                        for (int i = 0; i < TblCol.Rows.Count; i++)
                        {
                            // TblCol drives the loop, so a control with no Def_Tables row is never
                            // filled.
                            fieldName = TblCol.Rows[i]["Fieldname"].ToString();
                            if ((tempCtrl = tagForm.Controls[fieldName]) != null)
                            {
                                // The switch compares exact runtime type names, so a subclass of
                                // TextBox or ComboBox that has another type name is skipped.
                                switch (tempCtrl.GetType().Name)
                                {
                                    case "TextBox":
                                        tempCtrl.Text = dr[fieldName].ToString();
                                        break;
                                    // A boolean column maps to a pair of radio buttons. The one
                                    // named after the field shows true, and its partner, named
                                    // with the field name plus 1, shows the opposite. The partner
                                    // must exist, or the null cast throws and Read returns false.
                                    // DBNull does not equal true, so it selects the partner.
                                    case "RadioButton":
                                        ((RadioButton)tempCtrl).Checked = dr[fieldName].Equals(true);
                                        ((RadioButton)tagForm.Controls[fieldName + "1"]).Checked = !dr[fieldName].Equals(true);
                                        break;
                                    case "CheckBox":
                                        ((CheckBox)tempCtrl).Checked = dr[fieldName].Equals(true);
                                        break;
                                    // Editor controls are set through reflection on an InnerText
                                    // property. That property must exist, or GetProperty returns
                                    // null and the call throws.
                                    case "controls_editor_ascx":
                                        tempCtrl.GetType().GetProperty("InnerText").SetValue(tempCtrl, dr[fieldName].ToString(), null);
                                        break;
                                    case "ComboBox":
                                        ComboBox box = (ComboBox)tempCtrl;
                                        // IndexOf returns -1 for a value that is not in the list,
                                        // which clears the selection.
                                        box.SelectedIndex = box.Items.IndexOf(dr[fieldName].ToString());
                                        break;
                                }
                            }
                        }
                    }
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                this.ErrDesc = "DBDOA.Read读取数据出错";
                return false;
            }
        }

        /// <summary>
        /// 保存指定数据
        /// </summary>
        /// <param name="where">where条件</param>
        /// <returns>是否成功保存</returns>
        public bool Save(string where)
        {
            try
            {
                if (string.IsNullOrEmpty(this.TableName))
                {
                    throw new Exception("TableName Is Null");
                }
                using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    string fieldName;
                    Control tempCtrl;
                    StringBuilder updatesql = new StringBuilder();
                    List<SqlParameter> parms = new List<SqlParameter>();
                    updatesql.Append("update " + this.TableName + " set ");
                    for (int i = 0; i < TblCol.Rows.Count; i++)
                    {
                        // Identity columns are never written, since SQL Server rejects updates to
                        // them.
                        if (TblCol.Rows[i]["IsIdentity"].Equals(true))
                        {
                            continue;
                        }
                        fieldName = TblCol.Rows[i]["Fieldname"].ToString();
                        // Disabled controls are left out of the statement, so their columns keep
                        // their stored values.
                        if ((tempCtrl = tagForm.Controls[fieldName]) != null && tempCtrl.Enabled == true)
                        {
                            switch (tempCtrl.GetType().Name)
                            {
                                case "TextBox":
                                    // An empty text box falls back to the Def_Tables default. A
                                    // datetime default is written unquoted, so its text runs as
                                    // SQL; any other default goes inside single quotes. With no
                                    // default, the column is left out.
                                    if (string.IsNullOrEmpty(tempCtrl.Text))
                                    {
                                        if (TblCol.Rows[i]["DefValue"] != System.DBNull.Value)
                                        {
                                            if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                            {
                                                updatesql.AppendFormat("{0}={1},", fieldName,TblCol.Rows[i]["DefValue"]);
                                            }
                                            else
                                            {
                                                updatesql.AppendFormat("{0}='{1}',", fieldName, TblCol.Rows[i]["DefValue"]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Non-empty text is passed as a parameter whose suffix is
                                        // the column's row index in TblCol, which keeps names
                                        // unique. For example, Name at index 2 becomes Name=@p2
                                        // with parameter @p2.
                                        updatesql.AppendFormat("{0}=@p{1},", fieldName, i);
                                        parms.Add(new SqlParameter("@p" + i, tempCtrl.Text));
                                    }
                                    break;
                                // Only TextBox and RadioButton controls are written. The CheckBox,
                                // ComboBox and editor values that Read fills are not saved here.
                                case "RadioButton":
                                    updatesql.AppendFormat("{0}={1},", fieldName, (((RadioButton)tempCtrl).Checked ? 1 : 0));
                                    break;
                            }
                        }
                    }
                    // Drops the trailing comma. Example: Name set to Tom at index 2 and a checked
                    // Active radio button give update T set Name=@p2,Active=1 where Id=5. If no
                    // column was added, this removes the space after set instead, the statement
                    // fails and Save returns false.
                    updatesql.Remove(updatesql.Length - 1, 1);
                    updatesql.Append(" where " + where);
                    SqlHelper.ExecuteNonQuery(conn,
                        CommandType.Text, updatesql.ToString(), parms.ToArray());
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                this.ErrDesc = "DBDOA.Save保存数据出错";
                return false;
            }
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <returns>是否成功保存</returns>
        public bool Insert()
        {
            try
            {
                if (string.IsNullOrEmpty(this.TableName))
                {
                    throw new Exception("TableName Is Null");
                }
                using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
                {
                    if (TblCol == null)
                    {
                        LoadTblCol(conn);
                    }
                    string fieldName;
                    Control tempCtrl;
                    StringBuilder ColFieldSql = new StringBuilder();
                    StringBuilder ValFieldSql = new StringBuilder();
                    List<SqlParameter> parms = new List<SqlParameter>();
                    for (int i = 0; i < TblCol.Rows.Count; i++)
                    {
                        if (TblCol.Rows[i]["IsIdentity"].Equals(true))
                        {
                            continue;
                        }
                        fieldName = TblCol.Rows[i]["Fieldname"].ToString();
                        if ((tempCtrl = tagForm.Controls[fieldName]) != null && tempCtrl.Enabled == true)
                        {
                            switch (tempCtrl.GetType().Name)
                            {
                                case "TextBox":
                                    if (string.IsNullOrEmpty(tempCtrl.Text))
                                    {
                                        if (TblCol.Rows[i]["DefValue"] != System.DBNull.Value)
                                        {
                                            if (TblCol.Rows[i]["fieldType"].Equals("datetime"))
                                            {
                                                ColFieldSql.AppendFormat("{0},", fieldName);
                                                ValFieldSql.AppendFormat("{0},", TblCol.Rows[i]["DefValue"]);
                                            }
                                            else
                                            {
                                                ColFieldSql.AppendFormat("{0},", fieldName);
                                                ValFieldSql.AppendFormat("'{0}',", TblCol.Rows[i]["DefValue"]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ColFieldSql.AppendFormat("{0},", fieldName);
                                        ValFieldSql.AppendFormat("@p{0},", i);
                                        parms.Add(new SqlParameter("@p" + i, tempCtrl.Text));
                                    }
                                    break;
                                case "RadioButton":
                                    ColFieldSql.AppendFormat("{0},", fieldName);
                                    // Unlike Save, the radio value is quoted here as '1' or '0',
                                    // so the database converts it to the column type.
                                    ValFieldSql.AppendFormat("'{0}',", (((RadioButton)tempCtrl).Checked ? 1 : 0));
                                    break;
                            }
                        }
                    }
                    // If no column was collected, both builders are empty, Remove at index -1
                    // throws and Insert returns false.
                    ColFieldSql.Remove(ColFieldSql.Length - 1, 1);
                    ValFieldSql.Remove(ValFieldSql.Length - 1, 1);
                    // The column and value lists stay aligned because every branch appends to both
                    // together.
                    string insertsql = "insert into " + TableName + " ( " + ColFieldSql +
                        ") values(" + ValFieldSql + ")";
                    SqlHelper.ExecuteNonQuery(conn,
                        CommandType.Text, insertsql, parms.ToArray());
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                this.ErrDesc = "DBDOA.Save添加数据出错";
                return false;
            }
        }

        /// <summary>
        /// 删除指定数据
        /// </summary>
        /// <param name="where">where条件</param>
        /// <returns>是否成功删除</returns>
        public bool Delete(string where)
        {
            try
            {
                if (string.IsNullOrEmpty(this.TableName))
                {
                    throw new Exception("TableName Is Null");
                }
                using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
                {
                    // Delete needs no column list, so it neither loads nor uses TblCol.
                    SqlHelper.ExecuteNonQuery(conn,
                        CommandType.Text, "delete  from " + this.TableName + "  where " + where);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                this.ErrDesc = "DBDOA.Read删除数据出错";
                return false;
            }
        }

        /// <summary>
        /// 默认默认表主键Id
        /// </summary>
        /// <returns></returns>
        public int GenID()
        {
            return GenID(TableName, "Id");
        }

        /// <summary>
        /// 传入主键名
        /// </summary>
        /// <param name="pkey"></param>
        /// <returns></returns>
        public int GenID(string pkey)
        {
            return GenID(TableName, pkey);
        }

        /// <summary>
        /// 执行生成ID的存储过程
        /// </summary>
        /// <param name="tblname">表名</param>
        /// <returns>数据库新生成的Id</returns>
        public int GenID(string tblname, string pkey)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
                {
                    // Gen_Id takes the table and column names and returns the new value through
                    // the output parameter @rid. The return value @retVal is collected but not
                    // read.
                    SqlParameter[] param = new SqlParameter[4];
                    param[0] = new SqlParameter("@tblname", SqlDbType.NVarChar, 50,
                        ParameterDirection.Input, true, 0, 0, "@tblname",
                        DataRowVersion.Default, tblname);
                    param[1] = new SqlParameter("@colname", SqlDbType.NVarChar, 50,
                        ParameterDirection.Input, false, 0, 0, "@colname",
                        DataRowVersion.Default, pkey);
                    param[2] = new SqlParameter("@rid", SqlDbType.Int, 4,
                        ParameterDirection.Output, true, 0, 0, "@rid",
                        DataRowVersion.Default, 0);
                    param[3] = new SqlParameter("@retVal", SqlDbType.Int, 4,
                        ParameterDirection.ReturnValue, false, 0, 0, "@retVal",
                        DataRowVersion.Default, 0);
                    SqlHelper.ExecuteNonQuery(conn,
                       CommandType.StoredProcedure, "Gen_Id", param);
                    return Convert.ToInt32(param[2].Value);
                }
            }
            catch (Exception ex)
            {
                // This path is not logged, and 0 is the failure result, so callers must check Ex.
                this.Ex = ex;
                this.ErrDesc = "DBQUERYA.QueryByPage读取数据出错";
                return 0;
            }
        }


        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="storename">存储过程名称</param>
        /// <returns>是否成功执行</returns>
        public bool ExcStore(string storename)
        {
            //执行存储过程。
            try
            {
                using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
                {
                    // No parameters are passed, so only procedures that take none fit here.
                    SqlHelper.ExecuteNonQuery(conn,
                   CommandType.StoredProcedure, storename);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                this.ErrDesc = "DBDOA.ExcStore执行存储过程出错";
                return false;
            }
        }
    }
}
