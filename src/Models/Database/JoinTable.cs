/*
 * Holds one join of a table query (the joined table, its alias, the join mode and the ON text) and
 * renders it as a single SQL line; TableQuery creates these and calls ToSql on each while
 * rendering its statements.
 */
namespace net.xBei.Models.Database
{
    /// <summary>
    ///
    /// </summary>
    public struct JoinTable
    {
        /// <summary>
        ///
        /// </summary>
        public string Table { get; private set; }
        /// <summary>
        ///
        /// </summary>
        public string Alias { get; private set; }
        /// <summary>
        ///
        /// </summary>
        public JoinTableMode Mode { get; private set; }
        /// <summary>
        ///
        /// </summary>
        public string Conditions { get; private set; }
        /// <summary>
        /// Values are stored exactly as given; TableQuery passes the table and alias through
        /// FixSqlKeyName before calling this.
        /// </summary>
        public JoinTable(string table, string alias, JoinTableMode mode, string conditions)
        {
            Table = table;
            Alias = alias;
            Mode = mode;
            Conditions = conditions;
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="format"></param>
        /// <param name="indent"></param>
        /// <returns></returns>
        public string ToSql(bool format = false, int indent = 0)
        {
            // Mode prints by its enum name and format is not used, so mode LEFT, table b, alias B2
            // and indent 1 give a tab, then LEFT JOIN b B2 ON, then the conditions text verbatim.
            return $"{TableQuery.GetIndent(indent)}{Mode} JOIN {Table} {Alias} ON {Conditions}";
        }
    }
}
