/*
 * Builds a MySQL WHERE fragment, the JOIN clauses it needs and its bound parameters from a tree of
 * condition items, using a static list of registered conditions. BuilderSql sends each top-level
 * item to Parse. Parse recurses into child groups, finds the registered condition by field name
 * and turns the operator into SQL. Every call in one build shares the same joinTables and
 * parameters lists, so parameter names count up across the whole tree. Helpers quote identifiers
 * and select columns and split comma-like input into list values.
 */
using net.xBei.Helper;
using MySqlConnector;

using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace net.xBei.Models.FilterCondition
{
    public class Factory
    {
        /// <summary>
        /// 可用的条件清单
        /// </summary>
        private readonly static List<ICondition> conditions = [];
        /// <summary>
        /// 添加条件
        /// </summary>
        /// <param name="item"></param>
        public static void Add(ICondition item)
        {
            // The list is static and shared by all callers, and duplicates are not checked. Parse
            // uses the first entry whose Name matches, so conditions must be added before any
            // build that uses them.
            conditions.Add(item);
        }
        /// <summary>
        /// 获取所有条件
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<object> GetConditions()
        {
            // The Select is lazy, so the name and description pairs reflect the list at the time
            // they are enumerated.
            return conditions.Select(c => new Tuple<string, string>(c.Name, c.Description));
        }

        /// <summary>
        /// 构建搜索条件
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="existsJoinTableList"></param>
        /// <returns></returns>
        public static (List<string> joinTables, string conditionClause, IEnumerable<MySqlParameter>) BuilderSql(ConditionItem filter, IEnumerable<string> existsJoinTableList)
        {
            List<string> joinTables = [];
            List<MySqlParameter> parameters = [];
            // Only ConditionRange.All joins with AND. Any other range joins with OR.
            var operator_ = filter.Range == ConditionRange.All ? " AND " : " OR ";

            // Blank fragments from unknown fields, unsupported operators or non-string list values
            // are dropped before joining, so no dangling AND or OR is left. Parse fills joinTables
            // and parameters as this sequence is consumed.
            var conditionStr = ArrayHelper.JoinBy(filter.Conditions.Select(c => Parse(c, existsJoinTableList, joinTables, parameters)).Where(s => !string.IsNullOrWhiteSpace(s)), operator_);

            return (joinTables, conditionStr, parameters);
        }

        internal static string GetParameterName(IEnumerable<MySqlParameter> parameters)
        {
            // The name depends only on the current count. For example, with two parameters already
            // added the next one is "p3". This works only while the list only grows.
            return "p" + (parameters.Count() + 1);
        }
        /// <summary>
        /// 解析条件
        /// </summary>
        /// <param name="item"></param>
        /// <param name="existsJoinTableList"></param>
        /// <param name="joinTables"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        internal static string Parse(ConditionItem item, IEnumerable<string> existsJoinTableList, List<string> joinTables, List<MySqlParameter> parameters)
        {
            // 存在子条件
            if (item.Conditions?.Count > 0)
            {
                var operator_ = item.Range == ConditionRange.All ? " AND " : " OR ";

                // Children share the same joinTables and parameters lists, so nested parameters
                // keep counting on from their parent's.
                var subCondition = ArrayHelper.JoinBy(item.Conditions.Select(c => Parse(c, existsJoinTableList, joinTables, parameters)).Where(s => !string.IsNullOrWhiteSpace(s)), operator_);
                // The group is wrapped in parentheses so its own AND or OR binds inside it when
                // joined with the outer operator.
                return "(" + subCondition + ")";
            }

            // 根据名字获取条件对象
            var condition = conditions.FirstOrDefault(c => c.Name == item.Field);
            // An unregistered field gives an empty string, and the caller filters it out.
            if (condition == null) return string.Empty;

            // 判断是否需要JOIN
            if (condition.MustJoin && !existsJoinTableList.Contains(condition.JoinTable))
            {
                // A JOIN is added only when the table is not already in the caller's existing join
                // list.
                joinTables.Add(condition.GetJoin());
            }

            // The name is taken before the switch, and each single-value case adds exactly one
            // parameter under it.
            var fieldParameter = GetParameterName(parameters);
            switch (item.Operator)
            {
                case "=":
                case ">":
                case "<":
                case ">=":
                case "<=":
                case "!=":
                    parameters.Add(new MySqlParameter(fieldParameter, item.Result));
                    // Only the value is bound. FieldName is placed into the SQL text as it is.
                    return $"({condition.FieldName} {item.Operator} @{fieldParameter})";
                case "^=": // 开始有
                    // Starts with: a value of "ab" binds "ab%".
                    parameters.Add(new MySqlParameter(fieldParameter, string.Format("{0}%", item.Result)));
                    return $"({condition.FieldName} LIKE @{fieldParameter})";
                case "!^=":
                    parameters.Add(new MySqlParameter(fieldParameter, string.Format("{0}%", item.Result)));
                    return $"({condition.FieldName} NOT LIKE @{fieldParameter})";
                case "()": // 包含
                    // Contains: a value of "ab" binds "%ab%".
                    parameters.Add(new MySqlParameter(fieldParameter, string.Format("%{0}%", item.Result)));
                    return $"({condition.FieldName} LIKE @{fieldParameter})";
                case "!()":
                    parameters.Add(new MySqlParameter(fieldParameter, string.Format("%{0}%", item.Result)));
                    return $"({condition.FieldName} NOT LIKE @{fieldParameter})";
                case "{}":
                    // A list match needs a string result. Any other type gives an empty fragment.
                    if (item.Result is string str)
                    {
                        // For example, the text "a，b" binds p1 and p2 and yields "field IN
                        // (@p1,@p2)" when no parameters existed before.
                        var arrayParameters = GetArray(str, parameters);
                        return condition.FieldName + " IN (" + ArrayHelper.JoinBy(arrayParameters.Select(p => "@" + p.ParameterName), ",") + ")";
                    }
                    else
                    {
                        return "";
                    }
                case "!{}":
                    if (item.Result is string str1)
                    {
                        var arrayParameters = GetArray(str1, parameters);
                        return condition.FieldName + " NOT IN (" + ArrayHelper.JoinBy(arrayParameters.Select(p => "@" + p.ParameterName), ",") + ")";
                    }
                    else
                    {
                        return "";
                    }
            }
            // An operator not listed above gives an empty fragment.
            return "";
        }

        /// <summary>
        /// 解析数组类型搜索
        /// </summary>
        /// <param name="str"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IEnumerable<MySqlParameter> GetArray(string str, List<MySqlParameter> parameters)
        {
            // The text is split on comma-like marks and blank pieces are removed.
            var oList = FixArrayResult(str);
            var param_list = new List<MySqlParameter>();
            foreach (var item in oList)
            {
                // Each name is read from the shared list's count before the parameter is added to
                // it, so pieces get consecutive names.
                var parameter = new MySqlParameter()
                {
                    ParameterName = GetParameterName(parameters),
                    Value = item,
                    DbType = DbType.String,
                };


                param_list.Add(parameter);
                // The parameter goes into both the returned list and the shared list. The shared
                // list places it in the query, and the returned list lets the caller build the
                // placeholder text.
                parameters.Add(parameter);
            }
            return param_list;
        }

        /// <summary>
        /// 解析数组类型搜索
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IEnumerable<MySqlParameter> GetArray<T>(IEnumerable<T> list, List<MySqlParameter> parameters)
        {
            var pa_list = new List<MySqlParameter>();
            foreach (var it in list)
            {
                // Items that are already MySqlParameter are reused with their own name. Other
                // values are wrapped under the next generated name.
                var parameter = it is MySqlParameter it_param ? it_param : new MySqlParameter()
                {
                    ParameterName = GetParameterName(parameters),
                    Value = it,
                };

                pa_list.Add(parameter);
                parameters.Add(parameter);
            }
            return pa_list;
        }


        /// <summary>
        /// 添加参数并返回参数表达式
        /// </summary>
        /// <param name="value"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static MySqlParameter AddParameter(string value, List<MySqlParameter> parameters)
        {
            // These overloads use the KEY prefix instead of p. For example, with three parameters
            // already present the new one is KEY4.
            var name = $"KEY{parameters.Count + 1}";
            var key = new MySqlParameter(name, value);
            parameters.Add(key);
            return key;
        }
        public static MySqlParameter AddParameter(int value, List<MySqlParameter> parameters)
        {
            var name = $"KEY{parameters.Count + 1}";
            var key = new MySqlParameter(name, value);
            parameters.Add(key);
            return key;
        }
        public static MySqlParameter AddParameter(decimal value, List<MySqlParameter> parameters)
        {
            var name = $"KEY{parameters.Count + 1}";
            var key = new MySqlParameter(name, value);
            parameters.Add(key);
            return key;
        }
        public static MySqlParameter AddParameter(DateTime value, List<MySqlParameter> parameters)
        {
            var name = $"KEY{parameters.Count + 1}";
            var key = new MySqlParameter(name, value);
            parameters.Add(key);
            return key;
        }

        /// <summary>
        /// Matches a call shape, name(args). Group 1 is a name of letters and underscores, group 2
        /// is the text inside the parentheses, and case is ignored.
        /// </summary>
        private static Regex regFunc = new Regex(@"^\s*([a-z_]+)\s*?\((.+)\s*\)\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// 修复SQL键值名称
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string FixSqlKeyName(string input)
        {
            // The literal '' is passed through. A name that already contains a backtick is only
            // trimmed. Any other name is trimmed and wrapped, so " id " becomes `id`.
            return input == "''" ? input : input.Contains('`') ? input.Trim() : '`' + input.Trim() + '`';
        }
        /// <summary>
        /// SQL字段合法性
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string FixSqlField(string input)
        {
            if (regFunc.Match(input) is Match m && m.Success)
            {
                // The argument is fixed recursively, so "sum(t.price)" becomes "sum(`t`.`price`)".
                return m.Groups[1].Value + "(" + FixSqlField(m.Groups[2].Value) + ")";
            }
            else if (input.Contains(','))
            {
                // Input containing a comma is returned unchanged.
                return input;
            }
            else if (decimal.TryParse(input, out _))
            {
                // Numeric literals are trimmed but not quoted, so they stay numbers in SQL.
                return input.Trim();
            }
            else
            {
                // Each dotted part is quoted on its own, so "u.name" becomes "`u`.`name`".
                return input.Contains('.') ?
                    input.Split('.').Select(FixSqlKeyName).JoinBy('.') :
                    FixSqlKeyName(input);
            }
        }


        /// <summary>
        /// 合法的查询SQL列字段
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string FixSelectField(string input)
        {
            input = input.Trim();
            // A lone star is kept as it is.
            if (input == "*")
            {
                return input;
            }
            else if (input.Contains('(') && input.Contains(')'))   // 函数内的内容
            {
                // Text containing both parentheses is returned unchanged.
                return input;
            }
            else if (!input.Contains(' '))
            {
                return FixSqlField(input);
            }
            else
            {
                var regex = new Regex(@"\s+AS\s+", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                // The alias is split off on AS in any case. If no AS is found, a single space is
                // used instead.
                var arr = regex.Split(input);
                if (arr.Length <= 1)
                    arr = input.Split(' ');
                if (arr.Length <= 1)
                {
                    return FixSqlField(arr.FirstOrDefault() ?? string.Empty);
                }
                else
                {

                    // The alias is written as a quoted string with backslashes and single quotes
                    // doubled. For example, "u.name AS title" becomes "`u`.`name` AS 'title'".
                    return FixSqlField(arr[0]) + " AS '" + arr[1].Replace("\\", "\\\\").Replace("'", "''") + "'";
                }
            }
        }

        /// <summary>
        /// 修正数据值
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        internal static IEnumerable<string> FixArrayResult(string str)
        {
            // Full-width commas and enumeration commas become ASCII commas, colons are removed,
            // and blank pieces are dropped. For example, "a，b、c:d," gives a, b and cd.
            return str.Replace('，', ',').Replace('、', ',').Replace(":", "").Split(",").Where(s => !string.IsNullOrWhiteSpace(s));
        }
    }
}
