/*
 * Describes a filter condition tree and checks it before use. A top-level item acts as a group
 * whose Conditions list holds the leaf conditions, and IsValid walks from the group into each
 * child at level 1. A leaf is accepted only when its Operator is a key of the static OperatorList,
 * its Field is non-blank and its Result is set.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace net.xBei.Models.FilterCondition
{
    public class ConditionItem
    {
        /// <summary>
        /// 条件组属性结构
        /// </summary>
        public List<ConditionItem>? Conditions { get; set; } = null;
        /// <summary>
        /// 字段
        /// </summary>
        public string? Field { get; set; } = null;
        /// <summary>
        /// 字段运算符
        /// </summary>
        public string? Operator { get; set; } = null;
        /// <summary>
        /// 字段值表达式
        /// </summary>
        public ConditionRange? Range { get; set; }
        public int Id { get; set; }

        /// <summary>
        /// Typed as dynamic; IsValid only checks it for null and never inspects its type.
        /// </summary>
        public dynamic? Result { get; set; }
        /// <summary>
        /// 条件验证
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public bool IsValid(int level = 0)
        {
            // 组 验证子条件
            if(level == 0 && (this.Conditions == null || this.Conditions.Count < 1 || !this.Conditions.All(cc => cc.IsValid(level + 1))))
            {
                // Reached at level 0 when the group has no children or any child fails. For
                // example, a group with one child {Field "age", Operator ">=", Result 18} passes,
                // but the same child with Operator "==" fails because "==" is not a key.
                return false;
            }
            // 非组 验证自身
            else if(level > 0 && (this.Operator == null || !OperatorList.ContainsKey(this.Operator)))
            {
                // The lookup uses the dictionary's ordinal key comparison over the exact strings
                // below. OperatorList is a public mutable static field, so entries changed at
                // runtime change what is accepted.
                return false;
            }
            else if(level > 0 && string.IsNullOrWhiteSpace(this.Field))
            {
                return false;
            }
            else if(level > 0 && this.Result == null)
            {
                return false;
            }
            // A leaf's own Conditions and Range are never examined, and the group's own Field,
            // Operator and Result are not checked either.
            return true;
        }
        /// <summary>
        /// 支持的运算符
        /// </summary>
        public static Dictionary<string, string> OperatorList = new Dictionary<string, string>()
        {
            { "=", "等于" },
            { "!=", "不等于" },
            { ">", "大于" },
            { "<", "小于" },
            { ">=", "不小于" },
            { "<=", "不大于" },
            { "()", "包含" },
            { "!()", "不包含" },
            { "{}", "属于" },
            { "!{}","不属于" },
            { "1","真" },
            { "0","假" },
            { "any","之一" },
            { "all","全" },
        };
    }
}
