/*
 * Tests TableQuery, a builder that turns chained join, filter, grouping, ordering and paging calls
 * into SQL with backtick quoting, collecting the parameters as it goes. The first test compares
 * the generated text only. The second runs queries through the EF Core context of the "database"
 * fixture and checks counts and rows against its tq_item and tq_group data. Flat collapses
 * whitespace, so the comparisons ignore the builder's line breaks.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using net.xBei.Helper;
using net.xBei.Models.Database;
using net.xBei.Models.Request;

namespace WebApi.Library.Tests;

[Collection("database")]
public class TableQueryTests(Database db)
{
    /// <summary>
    /// Replaces every run of whitespace with one space, then trims both ends.
    /// </summary>
    static string Flat(string sql) => Regex.Replace(sql, @"\s+", " ").Trim();

    [Fact]
    public void WritesEachClause()
    {
        // The base table gets alias A1, and the LeftJoin with an empty alias is expected to get
        // A2; the repeated Where("A1.Price > 1") is expected to appear only once.
        var q = TableQuery.Create("tq_item").Join("tq_group", "g", "g.Id = A1.GroupId").LeftJoin("tq_group", "", "A2.Id = A1.GroupId").RightJoin("tq_group", "r", "r.Id = A1.GroupId")
            .Where("A1.Name", "apple").Where("A1.Price > 1").Where("A1.Price > 1").Where("A1.GroupId = @gid", "gid", 1).WhereOr("A1.Id = 1", "A1.Id = 2")
            .WhereIn("A1.Id", new[] { 1, 2 }).WhereNotIn("A1.Id", new[] { 3 }).WhereLike("A1.Name", "a%")
            .WhereBetween("A1.Id", 1, 5).WhereBetween("A1.Price", 1m, 3m).WhereBetween("A1.Created", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31))
            .WhereExistsSubTable(t => "SELECT 1 FROM tq_group s WHERE s.Id = A1.GroupId").GroupBy("A1.Id").OrderBy("A1.Name").OrderByDescending("A1.Price").Limit(10, 5);
        // Parameters share one running counter: the value Where takes p1, the named gid fills slot
        // 2, the In lists take p3 to p5, and Like and Between switch to a KEY prefix for 6 to 12.
        const string from = "FROM `tq_item` `A1` INNER JOIN `tq_group` `g` ON g.Id = A1.GroupId LEFT JOIN `tq_group` `A2` ON A2.Id = A1.GroupId RIGHT JOIN `tq_group` `r` ON r.Id = A1.GroupId"
            + " WHERE `A1`.`Name` = @p1 AND (A1.Price > 1) AND (A1.GroupId = @gid) AND ((A1.Id = 1) OR (A1.Id = 2)) AND (`A1`.`Id` IN (@p3,@p4)) AND (`A1`.`Id` NOT IN (@p5))"
            + " AND ((`A1`.`Name` LIKE @KEY6)) AND ((`A1`.`Id` BETWEEN @KEY7 AND @KEY8)) AND ((`A1`.`Price` BETWEEN @KEY9 AND @KEY10)) AND ((`A1`.`Created` BETWEEN @KEY11 AND @KEY12))"
            + " AND EXISTS(SELECT 1 FROM tq_group s WHERE s.Id = A1.GroupId) GROUP BY `A1`.`Id`";
        // Kept apart from the FROM text because the count query leaves out ORDER BY and LIMIT.
        const string tail = " ORDER BY `A1`.`Name` ASC,`A1`.`Price` DESC LIMIT 10 OFFSET 5";

        Assert.Equal("SELECT * " + from + tail, Flat(q.ToSql()));
        // A field list makes the select DISTINCT; plain columns are backtick-quoted, an AS alias
        // is quoted as a string, and expressions pass through unchanged.
        Assert.Equal("SELECT DISTINCT `A1`.`Id`, `A1`.`Name` AS '名字', count(A1.Id) c " + from + tail, Flat(q.ToSql(["A1.Id", "A1.Name AS 名字", "count(A1.Id) c"])));
        // The count query counts the given column as distinct and drops ordering and paging.
        Assert.Equal("SELECT COUNT(DISTINCT `A1`.`Id`) `COUNT` " + from, Flat(q.ToCountSql("A1.Id")));
        Assert.Equal(["p1", "gid", "p3", "p4", "p5", "KEY6", "KEY7", "KEY8", "KEY9", "KEY10", "KEY11", "KEY12"], q.Parameters.Select(p => p.ParameterName));
        Assert.Equal("SELECT * FROM `tq_item` `A1` LIMIT 3", Flat(TableQuery.Create("tq_item").Limit(3).ToSql()));
        Assert.Contains("`A1`.`Id`, `A1`.`Name`", TableQuery.Create("tq_item").ToSql(["A1.Id", "A1.Name"]));
        // With format: true the fields are separated by CRLF line breaks.
        Assert.Contains("`A1`.`Id`,\r\n`A1`.`Name`", TableQuery.Create("tq_item").ToSql(["A1.Id", "A1.Name"], format: true));
    }

    [Fact]
    public async Task RunsOnTheServer()
    {
        string[] fields = ["A1.Id", "A1.Name", "A1.Price", "A1.Created", "A1.GroupId"];
        var fruit = TableQuery.Create("tq_item").Join("tq_group", "g", "g.Id = A1.GroupId").Where("g.Title", "水果").WhereBetween("A1.Price", 1m, 5m);
        // Only rows in the group titled 水果 with a price between 1 and 5 count, and 2 are expected.
        Assert.Equal(2, await fruit.CountAsync(db.Context.Database, "A1.Id"));
        // Even with GROUP BY, the count is expected to be the single total of 5.
        Assert.Equal(5, await TableQuery.Create("tq_item").GroupBy("A1.GroupId").CountAsync(db.Context.Database, "A1.Id"));
        // Page 1 at size 1, ordered by price, is expected to hold banana.
        Assert.Equal(["banana"], (await fruit.GetListAsync(db.Context.Items, fields, i => i.Price, new SearchRequest { Page = 1, PageSize = 1 })).Select(i => i.Name));
        Assert.Equal(["apple", "banana"], fruit.Query(db.Context.Items, fields).OrderBy(i => i.Id).Select(i => i.Name));
        // FromQuery accepts the fields as an array or as one comma-joined string, with the same
        // rows either way.
        Assert.Equal(["apple", "banana"], fruit.FromQuery(fields, db.Context.Items).OrderBy(i => i.Id).Select(i => i.Name));
        Assert.Equal(["apple", "banana"], fruit.FromQuery(string.Join(',', fields), db.Context.Items).OrderBy(i => i.Id).Select(i => i.Name));

        // Excludes Id 4, keeps names containing "a" and keeps rows created between the two dates;
        // three rows are expected.
        var plain = TableQuery.Create("tq_item").WhereNotIn("A1.Id", new[] { 4 }).WhereLike("A1.Name", "%a%").WhereBetween("A1.Created", new DateTime(2024, 1, 1), new DateTime(2024, 4, 30));
        Assert.Equal(["apple"], (await plain.GetListAsync(db.Context.Items, i => i.Id, new SearchRequest { Page = 3, PageSize = 1 })).Select(i => i.Name));
        Assert.Equal(["apple", "banana", "carrot"], plain.FromQuery(db.Context.Items).OrderBy(i => i.Id).Select(i => i.Name));
    }
}
