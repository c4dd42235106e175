/*
 * Checks the ArrayHelper and LogicHelper extension methods on small literal inputs: replacing,
 * sorting by key or by a given order, picking a maximum, distinct by a custom equality,
 * validation, set comparison, async chains, dictionary equality and short-circuit logic.
 */
using net.xBei.Helper;

namespace WebApi.Library.Tests;

public class CollectionTests
{
    /// <summary>
    /// Equality for DistinctByComparer looks at X only, with X as the matching hash code.
    /// </summary>
    public record Point(int X, int Y) : ArrayHelper.IDistinctEquality<Point>
    {
        public bool DistinctEquality(Point item) => X == item.X;
        public int GetDistinctEqualityHashCode() => X;
    }

    [Fact]
    public void SetReplacesOrAppends()
    {
        int[] list = [1, 2, 3];
        // Set replaces the matching element in place and appends when none matches.
        Assert.Equal([9, 2, 3], list.Set(n => n == 1, 9));
        Assert.Equal([1, 9, 3], list.Set(n => n == 2, 9));
        Assert.Equal([1, 2, 9], list.Set(n => n == 3, 9));
        Assert.Equal([1, 2, 3, 9], list.Set(n => n == 4, 9));
    }

    [Fact]
    public async Task SortingMaxDistinctAndChecks()
    {
        string[] words = ["b", "A", "c"];
        // The flag picks ascending when true and descending when false; without it the order is
        // ascending.
        Assert.Equal(["A", "b", "c"], words.SortBy(w => w, true));
        Assert.Equal([3, 2, 1], new[] { 2, 3, 1 }.SortBy(n => n, false));
        Assert.Equal([1.5m, 2m], new[] { 2m, 1.5m }.SortBy(n => n));
        // The list gives the key order: OrderBy follows 7, 5, 6 and OrderByDescending reverses it
        // to 6, 5, 7.
        Assert.Equal([6, 5, 7], new[] { 5, 6, 7 }.OrderByDescending([7, 5, 6], n => n));
        Assert.Equal([7, 5, 6], new[] { 5, 6, 7 }.OrderBy([7, 5, 6], n => n));
        // Returns the second selector's value for the item with the largest first key, b with 3,
        // and null when there are no items.
        Assert.Equal("b", new[] { ("a", 1m), ("b", 3m), ("c", 2m) }.Max(t => t.Item2, t => t.Item1));
        Assert.Null(Array.Empty<string>().Max(s => 0m, s => s));
        // (1, 2) has the same X as (1, 1), so only the first of them survives.
        Assert.Equal([new Point(1, 1), new Point(2, 1)], new[] { new Point(1, 1), new Point(1, 2), new Point(2, 1) }.DistinctByComparer());

        Assert.True(new[] { 1, 2 }.IsValid(n => n > 0));
        // An empty array fails the plain check.
        Assert.False(Array.Empty<int>().IsValid(n => n > 0));
        // The tuple form stops at the first failing item and returns its message; null input gives
        // 数据不能为空, and a full pass gives an empty message whatever the items said.
        Assert.Equal((false, "2 不对"), new[] { 1, 2 }.IsValid(n => (n < 2, $"{n} 不对")));
        Assert.Equal((false, "数据不能为空"), ((int[]?)null).IsValid(n => (true, "")));
        Assert.Equal((true, ""), new[] { 1 }.IsValid(n => (true, "x")));

        // SameAs ignores order; NotSameAs is its opposite, so [1, 1] against [1, 2] counts as not
        // the same.
        Assert.True(new[] { 1, 2 }.SameAs([2, 1]));
        Assert.False(new[] { 1, 2 }.SameAs([1, 3]));
        Assert.False(new[] { "a" }.NotSameAs(["a"]));
        Assert.True(new[] { 1, 1 }.NotSameAs([1, 2]));

        // Each step awaits the one before it, giving 10, 20 and 30, of which 20 and 30 pass.
        var result = await Task.FromResult(new[] { 1, 2, 3 }).SelectAsync(n => Task.FromResult(n * 10)).WhereAsync(n => n > 10).ToArrayAsync();
        Assert.Equal([20, 30], result);
    }

    [Fact]
    public async Task DictionariesAndLogic()
    {
        var a = new Dictionary<string, string> { ["k"] = "1", ["j"] = "2" };
        // IsEquals ignores key order but needs the same keys with the same values; two nulls are
        // equal.
        Assert.True(a.IsEquals(new() { ["j"] = "2", ["k"] = "1" }));
        Assert.False(a.IsEquals(new() { ["k"] = "1" }));
        Assert.False(a.IsEquals(new() { ["k"] = "1", ["j"] = "3" }));
        Assert.True(((Dictionary<string, string>)null!).IsEquals(null!));
        // Awaits each value task and keys the result by the number.
        Assert.Equal(new Dictionary<int, string> { [1] = "1", [2] = "2" }, await new[] { 1, 2 }.ToDictionaryAsync(n => n, n => Task.FromResult(n.ToString())));

        var calls = 0;
        // All stops at the first false and Any at the first true, so the counting second functions
        // never run and calls stays 0.
        Assert.False(LogicHelper.All(() => false, () => ++calls > 0));
        Assert.True(LogicHelper.Any(() => true, () => ++calls > 0));
        Assert.Equal(0, calls);
        Assert.True(new List<Func<bool>> { () => true }.All());
        // The value overloads apply every predicate to 5.
        Assert.True(LogicHelper.All(5, n => n > 1, n => n < 9));
        Assert.False(LogicHelper.Any(5, n => n > 6, n => n < 2));
    }
}
