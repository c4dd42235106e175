/*
 * Builds MySQL SELECT and COUNT statements as text for one base table. Chained calls, each
 * returning the same instance, collect joins, WHERE pieces, GROUP BY and ORDER BY fields, a limit
 * and MySqlParameter values in per-instance lists. The builder methods only record state, and
 * nothing is rendered until ToSql or ToCountSql runs. Calls can therefore come in any order,
 * though the order of Where, Join and OrderBy calls is kept in the output. The async and query
 * helpers pass the rendered text, plus the shared Parameters array, to Entity Framework Core
 * raw-SQL calls. Helpers on Models.FilterCondition.Factory process table names, fields and
 * parameter names along the way.
 */
using System.Linq.Expressions;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using MySqlConnector;
using net.xBei.Helper;

namespace net.xBei.Models.Database
{
    /// <summary>
    ///
    /// </summary>
    public class TableQuery : IToSql
    {
        /// <summary>
        /// Alias of the base table, written after the table name in every FROM clause; it becomes
        /// A1 when the constructor receives a blank alias.
        /// </summary>
        readonly string alias;
        /// <summary>
        ///
        /// </summary>
        internal string Table { get; }
        /// <summary>
        ///
        /// </summary>
        private List<JoinTable> JoinTables { get; set; }
        /// <summary>
        ///
        /// </summary>
        private List<MySqlParameter> parameters { get; set; }
        /// <summary>
        ///
        /// </summary>
        private List<string> groupByList { get; set; }
        /// <summary>
        ///
        /// </summary>
        private List<KeyValuePair<string, string>> orderList { get; set; }
        /// <summary>
        ///
        /// </summary>
        public MySqlParameter[] Parameters => parameters.ToArray();
        /// <summary>
        ///
        /// </summary>
        private List<string> where { get; set; }
        /// <summary>
        /// Next number for generated join aliases; the constructor sets it to 2 because A1 is the
        /// default base alias, so the first join without an alias gets A2 and the next gets A3.
        /// </summary>
        int aliasCount = 1;
        /// <summary>
        ///
        /// </summary>
        public int Size { get; private set; } = 0;
        /// <summary>
        ///
        /// </summary>
        public int Skip { get; private set; } = 0;
        public TableQuery(string table, string alias = "")
        {
            Table = Models.FilterCondition.Factory.FixSqlKeyName(table);
            this.alias = Models.FilterCondition.Factory.FixSqlKeyName(
                string.IsNullOrWhiteSpace(alias) ? "A1" : alias
                );
            aliasCount = 2;
            where = new List<string>();
            // All lists start empty, so a fresh query renders as SELECT * FROM the table with no
            // WHERE, GROUP BY, ORDER BY or LIMIT.
            JoinTables = new List<JoinTable>();
            parameters = new List<MySqlParameter>();
            orderList = new List<KeyValuePair<string, string>>();
            groupByList = new List<string>();
        }
		/// <summary>
		/// 
		/// </summary>
		/// <param name="table"></param>
		/// <param name="alias"></param>
		/// <returns></returns>
		public static TableQuery Create(string table, string alias = "") => new TableQuery(table, alias);
		/// <summary>
		///
		/// </summary>
		/// <param name="size"></param>
		/// <param name="skip"></param>
		/// <returns></returns>
		public TableQuery Limit(int size, int skip = 0)
        {
            // Size is clamped to at least 1 and Skip to at least 0, so Limit(0, -5) gives Size 1
            // and Skip 0; once Limit is called a LIMIT clause is always rendered, while a query
            // that never calls it keeps Size 0 and renders none.
            Size = Math.Max(1, size);
            Skip = Math.Max(0, skip);
            return this;
        }
        /// <summary>
        /// Or后面会加上前后括号，请注意考虑是否需要自行为每个Conditions添加括号
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public TableQuery WhereOr(params string[] conditions)
        {
            // Each condition gets its own parentheses, the conditions are joined by OR, and
            // Where(string) wraps the whole group again, so WhereOr("a=1", "b=2") adds ((a=1) OR
            // (b=2)) with a line break and tab before OR; the group is then ANDed with the other
            // conditions.
            return Where(
                conditions.Select(s => "(" + s + ")").JoinBy("\r\n\t OR ")
                );
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="param"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public TableQuery Where(string conditions, string param, object value)
        {
            // The parameter is built from the given name and value and follows the same
            // first-name-wins rule as the overload below.
            return Where(conditions, new MySqlParameter(param, value));
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public TableQuery Where(string conditions, MySqlParameter parameter)
        {
            where.Add("(" + conditions + ")");
            // The condition is always appended in parentheses, even if the same text is already
            // there; the parameter is added only when no parameter with that name exists, so a
            // repeated name keeps its first value and the new value is ignored.
            if (!parameters.Any(p => p.ParameterName == parameter.ParameterName))
            {
                parameters.Add(parameter);
            }
            return this;
        }
        /// <summary>
		/// 仅支持 EQUAls
		/// </summary>
		/// <param name="field"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public TableQuery Where(string field, object value) {
			// A new parameter name is chosen from the current list before the value is added under
			// it; the resulting condition is field = @name, without parentheses.
			var p = Models.FilterCondition.Factory.GetParameterName(parameters);
			parameters.Add(
				new MySqlParameter(p, value)
				);
			where.Add(Models.FilterCondition.Factory.FixSqlField(field) + " = @" +p);
			return this;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="conditions"></param>
		/// <returns></returns>
		public TableQuery Where(string conditions)
		{
            // Duplicates are detected by exact text after wrapping, so calling Where("x > 1")
            // twice adds it once, while "x>1" and "x > 1" both stay.
            if (where.Contains("(" + conditions + ")")) return this;
			where.Add("(" + conditions + ")");
			return this;
		}
		/// <summary>
		///
		/// </summary>
		/// <param name="subTableBuilder"></param>
		/// <returns></returns>
		public TableQuery WhereExistsSubTable(Func<TableQuery, string> subTableBuilder)
        {
            where.Add(@"EXISTS(" + subTableBuilder(this) + ")");
            // The builder receives this same query, so parameters it adds through this instance go
            // into the shared list rendered with the outer SQL; its returned text is put inside
            // EXISTS(...) with no extra parentheses and no duplicate check.
            return this;
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public TableQuery WhereIn<T>(string field, IEnumerable<T> values)
        {
            // Any() is evaluated here and the sequence is enumerated again by GetArray, so a lazy
            // sequence runs twice; an empty input is replaced by an empty array.
            if (!values.Any())
            {
                values = Array.Empty<T>();
            }
             // The local name shadows the field: GetArray is given the query's own list, and the
             // names of the parameters it returns become the @placeholders, joined by commas,
             // inside IN (...).
             var parameters = Models.FilterCondition.Factory.GetArray<T>(values , this.parameters);
            var f = Models.FilterCondition.Factory.FixSqlField(field);
            where.Add(@$"({f} IN ({parameters.Select(p=>"@"+p.ParameterName).JoinBy(",")}))");
            return this;
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public TableQuery WhereNotIn<T>(string field, IEnumerable<T> values)
        {
            if (!values.Any())
            {
                values = Array.Empty<T>();
            }
            // Same steps as WhereIn, with NOT IN in place of IN.
            var parameters = Models.FilterCondition.Factory.GetArray<T>(values , this.parameters);
            var f = Models.FilterCondition.Factory.FixSqlField(field);
            where.Add(@$"({f} NOT IN ({parameters.Select(p => "@" + p.ParameterName).JoinBy(",")}))");
            return this;
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public IEnumerable<MySqlParameter> GetArray<T>(IEnumerable<T> values)
            => Models.FilterCondition.Factory.GetArray<T>(values , parameters);
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public TableQuery WhereLike(string field, string value)
        {
            // AddParameter returns the parameter it created for value; value is bound as is, so
            // any % or _ wildcards must already be part of it.
            var p = Models.FilterCondition.Factory.AddParameter(value , parameters);
             // Routing through Where(string) adds one more pair of parentheses around the already
             // parenthesized LIKE test.
             return Where(@$"({Models.FilterCondition.Factory.FixSqlField(field)} LIKE @{p.ParameterName})");
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public TableQuery WhereBetween(string field, int begin, int end)
        {
            // Both bounds become separate parameters; MySQL BETWEEN includes both ends, so begin 1
            // and end 5 match 1 through 5, and if begin is greater than end nothing matches.
            var pB = Models.FilterCondition.Factory.AddParameter(begin , parameters);
            var pE = Models.FilterCondition.Factory.AddParameter(end , parameters);
            return Where(@$"({Models.FilterCondition.Factory.FixSqlField(field)} BETWEEN @{pB.ParameterName} AND @{pE.ParameterName})");
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public TableQuery WhereBetween(string field, decimal begin, decimal end)
        {
            // Same steps as the int overload, for decimal bounds.
            var pB = Models.FilterCondition.Factory.AddParameter(begin , parameters);
            var pE = Models.FilterCondition.Factory.AddParameter(end , parameters);
            return Where(@$"({Models.FilterCondition.Factory.FixSqlField(field)} BETWEEN @{pB.ParameterName} AND @{pE.ParameterName})");
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public TableQuery WhereBetween(string field, DateTime begin, DateTime end)
        {
            // Same steps as the int overload; both DateTime bounds are inclusive, so an end at
            // midnight excludes later times on that day.
            var pB = Models.FilterCondition.Factory.AddParameter(begin , parameters);
            var pE = Models.FilterCondition.Factory.AddParameter(end , parameters);
            return Where(@$"({Models.FilterCondition.Factory.FixSqlField(field)} BETWEEN @{pB.ParameterName} AND @{pE.ParameterName})");
        }
        /// <summary>
        /// InnerJoin
        /// </summary>
        /// <param name="table"></param>
        /// <param name="alias"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public TableQuery Join(string table, string alias, string conditions) => Join(table, alias, conditions , JoinTableMode.INNER);
        /// <summary>
        ///
        /// </summary>
        /// <param name="table"></param>
        /// <param name="alias"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
		public TableQuery LeftJoin(string table, string alias, string conditions) => Join(table, alias, conditions, JoinTableMode.LEFT);
        /// <summary>
        ///
        /// </summary>
        /// <param name="table"></param>
        /// <param name="alias"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
		public TableQuery RightJoin(string table, string alias, string conditions) => Join(table, alias, conditions, JoinTableMode.RIGHT);
		/// <summary>
		///
		/// </summary>
		/// <param name="table"></param>
		/// <param name="alias"></param>
		/// <param name="conditions"></param>
		/// <param name="mode"></param>
		/// <returns></returns>
		public TableQuery Join(string table, string alias, string conditions, JoinTableMode mode)
        {
            // The table name goes through FixSqlKeyName before the duplicate check below, so the
            // comparison uses the processed form.
            table = Models.FilterCondition.Factory.FixSqlKeyName(table);
            // A blank alias takes the next generated name, and the counter advances before the
            // duplicate check, so a join dropped as a duplicate still uses up a number.
            alias = Models.FilterCondition.Factory.FixSqlKeyName(string.IsNullOrWhiteSpace(alias) ? $"A{aliasCount++}" : alias);
            // A join with the same table and alias as an existing one is ignored, keeping the
            // first join's mode and conditions.
            if (JoinTables.Any(jt => jt.Table == table && jt.Alias == alias)) return this;
            // Joins are rendered in the order they were added, which matters when a later ON
            // condition refers to an earlier alias.
            JoinTables.Add(new JoinTable(table, alias, mode, conditions));
            return this;
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public TableQuery OrderByDescending(string field)
        {
            // Ordering on a field already in the list removes the old entry and appends the new
            // one at the end, so OrderBy("a"), OrderBy("b"), OrderByDescending("a") renders b
            // ASC,a DESC.
            field = Models.FilterCondition.Factory.FixSqlField(field);
            if (orderList.Any(kv => kv.Key == field))
            {
                orderList = orderList.Where(kv => kv.Key != field).ToList();
            }
            orderList.Add(new KeyValuePair<string, string>(field, "DESC"));
            return this;
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public TableQuery GroupBy(string field)
        {
            field = Models.FilterCondition.Factory.FixSqlField(field);
            // Fields are appended in call order with no duplicate check.
            groupByList.Add(field);
            return this;
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public TableQuery OrderBy(string field)
        {
            // Same replace-and-append rule as OrderByDescending, with ASC.
            field = Models.FilterCondition.Factory.FixSqlField(field);
            if (orderList.Any(kv => kv.Key == field))
            {
                orderList = orderList.Where(kv => kv.Key != field).ToList();
            }
            orderList.Add(new KeyValuePair<string, string>(field, "ASC"));
            return this;
        }
        /// <summary>
        ///
        /// </summary>
        /// <returns></returns>
        public TableQuery Rand()
        {
            // RAND() is appended as a sort key with no duplicate check, so it sorts after any
            // field added earlier and before any added later; calling this twice adds it twice.
            orderList.Add(new KeyValuePair<string, string>($"RAND()", "ASC"));
            return this;
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="database"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public async Task<int> CountAsync(DatabaseFacade database , string field)
        {
            // ToCountSql labels the column `COUNT`, and it is renamed to Value because SqlQueryRaw
            // for a scalar type reads a column named Value. With GROUP BY the query returns one
            // distinct count per group and Sum adds them up; an empty result gives 0. ORDER BY and
            // LIMIT are not part of the count SQL.
            return (await database.SqlQueryRaw<int>(ToCountSql(field).Replace("`COUNT`" ,"Value") , Parameters).ToListAsync()).Sum();
        }
        /// <summary>
        ///
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="dbSet"></param>
        /// <param name="orderBy"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<TEntity[]> GetListAsync<TEntity, TKey>(DbSet<TEntity> dbSet, Expression<Func<TEntity, TKey>> orderBy, Request.SearchRequest search
            ) where TEntity : class
        {
            // The raw SQL already carries this query's ORDER BY and LIMIT; EF Core composes the
            // descending sort and the Skip and Take from search over it as an outer query, so both
            // the inner and outer sorting and paging apply.
            return await dbSet.FromSqlRaw(ToSql() , Parameters)
                    .OrderByDescending(orderBy)
                    .Skip(search.Skip())
                    .Take(search.GetLimit())
                    .ToArrayAsync();
        }
        /// <summary>
        ///
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="dbSet"></param>
        /// <param name="fields"></param>
        /// <param name="orderBy"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<TEntity[]> GetListAsync<TEntity , TKey>(DbSet<TEntity> dbSet, IEnumerable<string> fields, Expression<Func<TEntity, TKey>> orderBy, Request.SearchRequest search
            ) where TEntity : class
        {
            // Same as the overload above, but only the given fields are selected, and EF Core
            // needs every column the entity maps to be present in the result.
            return await dbSet.FromSqlRaw(ToSql(fields) , Parameters)
                    .OrderByDescending(orderBy)
                    .Skip(search.Skip())
                    .Take(search.GetLimit())
                    .ToArrayAsync();
        }
		/// <summary>
		/// 
		/// </summary>
		/// <typeparam name="TEntity"></typeparam>
		/// <param name="dbSet"></param>
		/// <param name="fields"></param>
		/// <returns></returns>
		public IQueryable<TEntity> Query<TEntity>(
            DbSet<TEntity> dbSet,
            IEnumerable<string> fields,
            bool format = false,
            int indent = 0
            ) where TEntity : class
        {
            // Returns an unexecuted query that the caller can compose further; Parameters is
            // copied into a new array at this call, so parameters added afterwards are not
            // included.
            return dbSet.FromSqlRaw(ToSql(fields, format, indent), Parameters);
        }
        #region compose
        private static string FormatParameter(MySqlParameter p)
        {
            if (p.Value is DateTime) {
                return $"@{p.ParameterName} = '{p.Value}'";
            } else if (p.Value is String) {
                return $"@{p.ParameterName} = '{p.Value}'";
            } else return $"@{p.ParameterName} = {p.Value}";
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="format"></param>
        /// <param name="indent"></param>
        /// <returns></returns>
        public string ToSql(string fields, bool format = false, int indent = 0)
        {
            // Only the exact text * means all columns; text with a comma is split on commas
            // without trimming, so "a, b" yields "a" and " b", and a single name becomes a
            // one-item list.
            if (fields == "*") return ToSql(format, indent);
            else
                return ToSql(
                    (fields.Contains(',') ? fields.Split(',') : new[] { fields })
                    , format, indent);

        }
        /// <summary>
		/// 
		/// </summary>
		/// <param name="fields"></param>
		/// <param name="format"></param>
		/// <param name="indent"></param>
		/// <returns></returns>
		public string ToSql(IEnumerable<string> fields, bool format = false, int indent = 0)
        {
            // An empty field list falls back to SELECT *, which, unlike this overload, has no
            // DISTINCT.
            if (!fields.Any()) return ToSql(format, indent);
            var sql = new StringBuilder();
            // DISTINCT collapses rows that repeat across the selected fields, such as those that
            // joins can produce.
            sql.AppendLine("SELECT DISTINCT ");
            sql.Append(GetIndent(indent + 1));
            if (format) {
                // With format, each field after the first starts a new line and only the first is
                // indented; otherwise all fields share one line, separated by commas.
                sql.AppendLine(fields.Select(Models.FilterCondition.Factory.FixSelectField).JoinBy(",\r\n"));
            } else {
                sql.AppendLine(fields.Select(Models.FilterCondition.Factory.FixSelectField).JoinBy(", "));
            }
            sql.AppendLine($"FROM {Table} {this.alias}");
            if (JoinTables.Any()) {
                if (format) {
                    // Joins follow the FROM line directly, and in this overload both branches put
                    // a line break between joins.
                    sql.Append(JoinTables.Select(jt => jt.ToSql(format, indent + 1)).JoinBy("\r\n"));
                } else {
                    sql.Append(JoinTables.Select(jt => jt.ToSql(format, indent + 1)).JoinBy("\r\n"));
                }
            }
            if (where.Any()) {
                // The leading line break ends the last join line, which has no newline of its own;
                // conditions are joined by AND on new lines, indented one level past indent.
                sql.AppendLine("\r\nWHERE ");
                sql.AppendLine(where.JoinBy("\r\n " + GetIndent(indent + 1) + "AND "));
            }
            if(groupByList.Any())
            {
                sql.AppendLine("\r\nGROUP BY ");
                sql.AppendLine(groupByList.JoinBy(","));
            }
            if (orderList.Any()) {
                sql.AppendLine("\r\nORDER BY ");
                // Each entry renders as the key and its direction, for example b ASC,a DESC.
                sql.AppendLine(orderList.Select(kv => kv.Key + " " + kv.Value).JoinBy(","));
            }
            // Size 20 with Skip 40 gives LIMIT 20 OFFSET 40, Size 20 alone gives LIMIT 20, and
            // Size 0 with Skip 0 adds nothing.
            if (Size > 0 && Skip > 0) {
                sql.AppendLine($"LIMIT {Size} OFFSET {Skip}");
            } else if (Size > 0) {
                sql.AppendLine($"LIMIT {Size}");
            } else if (Skip > 0) {
                sql.AppendLine($"OFFSET {Skip}");
            }
            return sql.ToString();
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="field"></param>
        /// <param name="format"></param>
        /// <param name="indent"></param>
        /// <returns></returns>
        public string ToCountSql(string field, bool format = false, int indent = 0)
        {
            var sql = new StringBuilder();
            // Counts distinct values of one field over the same FROM, joins, WHERE and GROUP BY as
            // ToSql, leaving out ORDER BY and LIMIT; the `COUNT` alias is the name CountAsync
            // replaces.
            sql.AppendLine($"SELECT COUNT(DISTINCT {Models.FilterCondition.Factory.FixSqlField(field)}) `COUNT` ");
            sql.AppendLine($"FROM {Table} {this.alias}");
            if (JoinTables.Any()) {
                if (format) {
                    sql.Append(JoinTables.Select(jt => jt.ToSql(format, indent + 1)).JoinBy("\r\n"));
                } else {
                    // Unformatted joins are separated by a single space here, so they stay on one
                    // line.
                    sql.Append(JoinTables.Select(jt => jt.ToSql(format, indent + 1)).JoinBy(" "));
                }
            }
            if (where.Any()) {
                sql.AppendLine("\r\nWHERE ");
                // Append rather than AppendLine leaves the last condition without a newline, so
                // the line break at the start of GROUP BY separates them.
                sql.Append(where.JoinBy("\r\n " + GetIndent(indent + 1) + "AND "));
            }
            if (groupByList.Any()) {
                sql.AppendLine("\r\nGROUP BY ");
                sql.AppendLine(groupByList.JoinBy(","));
            }
            return sql.ToString();
        }
        /// <summary>
		/// 
		/// </summary>
		/// <param name="format"></param>
		/// <param name="indent"></param>
		/// <returns></returns>
		public string ToSql(bool format = false, int indent = 0)
        {
            var sql = new StringBuilder();
            // Selects every column of the base table and any joined tables, without DISTINCT,
            // using the same clause order as the field-list overload.
            sql.AppendLine("SELECT * ");
            sql.AppendLine($"FROM {Table} {this.alias}");
            if (JoinTables.Any()) {
                if (format) {
                    sql.Append(JoinTables.Select(jt => jt.ToSql(format, indent + 1)).JoinBy("\r\n"));
                } else {
                    sql.Append(JoinTables.Select(jt => jt.ToSql(format, indent + 1)).JoinBy(" "));
                }
            }
            if (where.Any()) {
                sql.AppendLine("\r\nWHERE ");
                sql.Append(where.JoinBy("\r\n " + GetIndent(indent + 1) + "AND "));
            }
            if (groupByList.Any()) {
                sql.AppendLine("\r\nGROUP BY ");
                sql.AppendLine(groupByList.JoinBy(","));
            }
            if (orderList.Any()) {
                sql.AppendLine("\r\nORDER BY ");
                sql.AppendLine(orderList.Select(kv => kv.Key + " " + kv.Value).JoinBy(","));
            }
            // Same LIMIT and OFFSET rules as the field-list overload.
            if (Size > 0 && Skip > 0) {
                sql.AppendLine($"LIMIT {Size} OFFSET {Skip}");
            } else if (Size > 0) {
                sql.AppendLine($"LIMIT {Size}");
            } else if (Skip > 0) {
                sql.AppendLine($"OFFSET {Skip}");
            }
            return sql.ToString();
        }
        #endregion


        /// <summary>
        ///
        /// </summary>
        /// <param name="name"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public TableQuery AddParameter(string name, object v) => AddParameter(new MySqlParameter(name, v));
        /// <summary>
        ///
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public TableQuery AddParameter(MySqlParameter p)
        {
            // Parameters are unique by name: a second parameter with an existing name is dropped
            // silently and the first value stays.
            if (parameters.Any(pp => pp.ParameterName == p.ParameterName))
            {
                return this;
            }
            else
            {
                parameters.Add(p);
                return this;
            }
        }
        /// <summary>
        ///
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public IEnumerable<MySqlParameter> AddWhereInParameters<T>(IEnumerable<T> list)
        {
            // Calls the same helper as GetArray with the shared list and returns the resulting
            // parameters, so the caller can place their names in its own IN list.
            return Models.FilterCondition.Factory.GetArray<T>(list, parameters);
        }
        /// <summary>
        /// Returns indent copies of paddingChar, tabs by default, so 2 gives two tabs and 0 or a
        /// negative value gives an empty string; JoinTable also uses this for its join lines.
        /// </summary>
        internal static string GetIndent(int indent, char paddingChar = '\t') => (indent < 1) ? string.Empty : ("".PadLeft(indent, paddingChar));
    }
}
