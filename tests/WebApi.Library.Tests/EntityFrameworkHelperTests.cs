using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using net.xBei.Helper;

namespace WebApi.Library.Tests;

[Collection("database")]
public class EntityFrameworkHelperTests(Database db)
{
    /// <summary>
    /// Ids from 101 up stay clear of the seeded 1–5. GroupId 9 is not a seeded group, so these rows
    /// can be found and removed by it.
    /// </summary>
    Item New(int id) => new() { Id = id, Name = "item" + id, Price = 1, Created = new DateTime(2025, 1, 1), GroupId = 9 };

    [Fact]
    public async Task ContextFromSetupDatabaseReadsAndWrites()
    {
        // SetupDatabase leaves sensitive data logging off.
        Assert.False(db.Context.GetService<IDbContextOptions>().FindExtension<CoreOptionsExtension>()!.IsSensitiveDataLoggingEnabled);
        db.Context.Items.AddRange(New(101), New(102), New(103), New(104));
        db.Context.SaveChanges();
        // Clearing the tracker makes the next reads go to the database instead of returning
        // tracked instances.
        db.Context.ChangeTracker.Clear();

        Assert.Equal(["item101", "item102"], db.Context.Items.Get(i => i.Id == 101 || i.Id == 102, i => i.Name).OrderBy(n => n));

        db.Context.Items.Update(i => i.Id == 101, i => { i.Price = 5; return i; });
        db.Context.Items.UpdateRealTime(i => i.Id == 102, i => { i.Price = 6; return i; });
        db.Context.SaveChanges();
        db.Context.ChangeTracker.Clear();
        Assert.Equal([5m, 6m], db.Context.Items.Where(i => i.Id == 101 || i.Id == 102).OrderBy(i => i.Id).Select(i => i.Price));

        db.Context.Items.Remove(i => i.Id == 103);
        db.Context.Items.Where(i => i.Id == 104).Remove(db.Context.Items);
        db.Context.SaveChanges();
        Assert.Equal([101, 102], db.Context.Items.Where(i => i.GroupId == 9).OrderBy(i => i.Id).Select(i => i.Id));

        Assert.True((await db.Context.Items.Where(i => i.Id == 101).IsExistsAsync(() => "不存在")).Data);
        var missing = await db.Context.Items.IsExistsAsync(i => i.Id == 103, () => "不存在");
        Assert.False(missing.Success);
        Assert.Equal("不存在", missing.Message);

        // Cleanup, so that a later run inserting the same ids does not hit the primary key.
        db.Context.Items.Remove(i => i.GroupId == 9);
        db.Context.SaveChanges();
        db.Context.ChangeTracker.Clear();
    }
}
