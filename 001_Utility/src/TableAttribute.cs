/*
 * Attribute that ties a class to a database table name and an optional description. DBQUERYA reads
 * TableName from the page type to choose the table it queries and the Def_Tables rows it loads.
 */
using System;

namespace Utility
{
    public class TableAttribute : Attribute
    {
        private string _tableName;
        private string _desc;
        #region propertys
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public string Description
        {
            get { return _desc; }
            set { _desc = value; }
        }
        #endregion

        #region ctors
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="tableName">表名</param>
        public TableAttribute(string tableName)
        {
            TableName = tableName;
            // Empty rather than null, so readers of Description need no null check.
            Description = string.Empty;
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="description">描述</param>
        public TableAttribute(string tableName, string description)
        {
            TableName = tableName;
            Description = description;
        }
        #endregion
    }
}
