/*
 * Extension helpers over Entity Framework Core queries and DbSets: filtered projection, bulk
 * update and delete by predicate, raw SQL built from a TableQuery, and existence checks wrapped in
 * ResponseData. Update and Remove only change the change tracker; rows are written when the
 * context saves changes.
 */
using Microsoft.EntityFrameworkCore;
using net.xBei.Models.Database;
using net.xBei.Models.json;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace net.xBei.Helper;

public static class EntityFrameworkHelper
{
    /// <summary>
    /// Predicate and selector are both expressions, so the projection can be translated to SQL
    /// instead of running in memory.
    /// </summary>
    public static IQueryable<TResult> Get<TSource, TResult>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate, Expression<Func<TSource, TResult>> selector)
    {
        return source.Where(predicate).Select(selector);
    }

    /// <summary>
    /// 默认扩展方法很多都是先查询索引再更新记录(估计为了触发数据监视)的
    /// 用这个扩展可以不用先查再更，避免两次数据库操作
    /// 一次性将数据加载到内存，处理完再一次性更新内存的操作
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="entities"></param>
    /// <param name="predicate"></param>
    /// <param name="callBack"></param>
    public static void Update<T>(this DbSet<T> entities, Expression<Func<T, bool>> predicate, Func<T, T> callBack) where T : class
    {
        // callBack is a Func, not an expression, so Select binds to the in-memory Enumerable
        // version: matching rows are loaded when UpdateRange enumerates the sequence, and each
        // returned entity is marked Modified.
        entities.UpdateRange(entities.Where(predicate).Select(callBack));
    }

    /// <summary>
    /// 默认扩展方法很多都是先查询索引再更新记录(估计为了触发数据监视)的
    /// 用这个扩展可以不用先查再更，避免两次数据库操作
    /// 先将数据加载到内存，然后在一一更新数据库数据
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="entities"></param>
    /// <param name="predicate"></param>
    /// <param name="callBack"></param>
    public static void UpdateRealTime<T>(this DbSet<T> entities, Expression<Func<T, bool>> predicate, Func<T, T> callBack) where T : class
    {
        // Loads all matching rows into an array before calling callBack, so the query is finished
        // before any entity is marked Modified.
        entities.UpdateRange(entities.Where(predicate).ToArray().Select(callBack).ToArray());
    }

    /// <summary>
    /// 安全删除
    /// </summary>
    /// <param name="predicate"></param>
    public static void Remove<T>(this DbSet<T> entities, Expression<Func<T, bool>> predicate) where T : class
    {
        // RemoveRange enumerates the filtered query, loading matching rows and marking each as
        // Deleted.
        entities.RemoveRange(entities.Where(predicate));
    }
    /// <summary>
    /// 安全删除
    /// </summary>
    /// <param name="db"></param>
    public static void Remove<T>(this IQueryable<T> entities, DbSet<T> db) where T : class
    {
        db.RemoveRange(entities);
    }
    /// <summary>
    /// 安全执行SQL查询
    /// </summary>
    public static IQueryable<TTable> FromQuery<TTable>(this TableQuery query, DbSet<TTable> tables) where TTable : class
        => tables.FromSqlRaw(query.ToSql(false, 0), query.Parameters);
    /// <summary>
    /// 安全执行SQL查询
    /// </summary>
    public static IQueryable<TTable> FromQuery<TTable>(this TableQuery query, string fields, DbSet<TTable> tables) where TTable : class
        => tables.FromSqlRaw(query.ToSql(fields, false, 0), query.Parameters);
    /// <summary>
    /// 安全执行SQL查询
    /// </summary>
    public static IQueryable<TTable> FromQuery<TTable>(this TableQuery query, IEnumerable<string> fields, DbSet<TTable> tables) where TTable : class
        => tables.FromSqlRaw(query.ToSql(fields, false, 0), query.Parameters);

    public async static Task<ResponseData<bool>> IsExistsAsync<TSource>([NotNull] this IQueryable<TSource> source, [NotNull] Func<string> errHandler)
    {
        // errHandler is called only when no row exists, and its message is returned with error
        // code 99999.
        return await source.AnyAsync() ? ResponseData<bool>.Ok(true) : ResponseData<bool>.Error(errHandler(), 99999);
    }
    public async static Task<ResponseData<bool>> IsExistsAsync<TSource>([NotNull] this IQueryable<TSource> source, [NotNull] Expression<Func<TSource, bool>> predicate, [NotNull] Func<string> errHandler)
    {
        return await source.AnyAsync(predicate) ? ResponseData<bool>.Ok(true) : ResponseData<bool>.Error(errHandler(), 99999);
    }
}
