using MySqlConnector;
using net.xBei.Helper;
using net.xBei.Models.Database;
using net.xBei.Models.FilterCondition;

namespace WebApi.Library.Tests;

[Collection("database")]
public class FilterConditionTests(Database db)
{
    /// <summary>
    /// The caller's own conditions, handed to Factory.Add.
    /// </summary>
    record Condition(string Name, string Description, string FieldName, string JoinTable = "", bool MustJoin = false) : ICondition
    {
        public string GetJoin() => JoinTable;
    }

    /// <summary>
    /// The static constructor runs once for this class, before any test uses the shared Factory.
    /// </summary>
    static FilterConditionTests()
    {
        Factory.Add(new Condition("name", "名称", "A1.Name"));
        Factory.Add(new Condition("price", "价格", "A1.Price"));
        Factory.Add(new Condition("id", "编号", "A1.Id"));
        // This condition reads from alias g, so it requires the join to g.
        Factory.Add(new Condition("group", "分组", "g.Title", "g", true));
    }

    static ConditionItem Item(string field, string op, object result) => new() { Field = field, Operator = op, Result = result };

    /// <summary>
    /// Joins tq_group as g, binds the built parameters and maps the selected columns onto Item.
    /// </summary>
    static string[] Names((List<string> joins, string clause, IEnumerable<MySqlParameter> parameters) built, Database db)
    {
        var query = TableQuery.Create("tq_item").Join("tq_group", "g", "g.Id = A1.GroupId").Where(built.clause);
        foreach (var p in built.parameters) query.AddParameter(p);
        return query.FromQuery(["A1.Id", "A1.Name", "A1.Price", "A1.Created", "A1.GroupId"], db.Context.Items).OrderBy(i => i.Id).Select(i => i.Name).ToArray();
    }

    [Fact]
    public void ConditionTreeBuildsSqlThatSelectsTheRows()
    {
        Assert.Contains(Tuple.Create("price", "价格"), Factory.GetConditions());
        var filter = new ConditionItem
        {
            Range = ConditionRange.All,
            Conditions = [
                Item("group", "=", "水果"),
                new() { Range = ConditionRange.Any, Conditions = [Item("price", ">", 10), Item("name", "^=", "ban")] },
                Item("unknown", "=", 1),
            ]
        };
        // The unknown field is left out of the clause. The second argument lists the joins already
        // present.
        var built = Factory.BuilderSql(filter, []);
        Assert.Equal(["g"], built.joinTables);
        // Parameters are numbered in the order the conditions appear.
        Assert.Equal("(g.Title = @p1) AND ((A1.Price > @p2) OR (A1.Name LIKE @p3))", built.conditionClause);
        Assert.Equal(["banana", "durian"], Names(built, db));
        // A join already listed is not returned again.
        Assert.Empty(Factory.BuilderSql(filter, ["g"]).joinTables);
    }

    [Fact]
    public void EachOperatorSelectsItsRows()
    {
        foreach (var (item, names) in new (ConditionItem, string[])[] {
            (Item("id", "=", 2), ["banana"]), (Item("id", "!=", 2), ["apple", "carrot", "durian", "eggplant"]),
            (Item("id", ">", 4), ["eggplant"]), (Item("id", "<", 2), ["apple"]),
            (Item("id", ">=", 4), ["durian", "eggplant"]), (Item("id", "<=", 1), ["apple"]),
            (Item("name", "^=", "ca"), ["carrot"]), (Item("name", "!^=", "a"), ["banana", "carrot", "durian", "eggplant"]),
            (Item("name", "()", "nan"), ["banana"]), (Item("name", "!()", "an"), ["apple", "carrot"]),
            (Item("id", "{}", "1，3、5"), ["apple", "carrot", "eggplant"]), (Item("id", "!{}", "1,2,3"), ["durian", "eggplant"]) })
        {
            // Names always joins g, so "g" is passed as already joined.
            Assert.Equal(names, Names(Factory.BuilderSql(new ConditionItem { Range = ConditionRange.Any, Conditions = [item] }, ["g"]), db));
        }
        // "{}" with a number instead of a list string produces no clause.
        Assert.Equal("", Factory.BuilderSql(new ConditionItem { Conditions = [Item("id", "{}", 1)] }, []).conditionClause);
    }

    [Fact]
    public void GroupIsValidWhenEveryChildIs()
    {
        Assert.True(new ConditionItem { Conditions = [Item("id", "=", 1), Item("name", "()", "a")] }.IsValid());
        // An empty group, an unknown operator, an empty field and a null result each make the
        // group invalid.
        Assert.False(new ConditionItem { Conditions = [] }.IsValid());
        Assert.False(new ConditionItem { Conditions = [Item("id", "~", 1)] }.IsValid());
        Assert.False(new ConditionItem { Conditions = [Item("", "=", 1)] }.IsValid());
        Assert.False(new ConditionItem { Conditions = [Item("id", "=", null!)] }.IsValid());
    }
}
