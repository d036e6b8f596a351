/*
 * Contract for database access in three styles: raw SQL strings with positional parameters, LINQ
 * expression predicates, and primary-key lookup. Every read is constrained to T : new(), so each
 * result type needs a public parameterless constructor. Most members return Tasks; QueryAll and
 * Query are the only synchronous ones.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface ISQLService
    {
        Task<int> ExecuteAsync(string query, params object[] parameters);

        Task<List<T>> QueryAsync<T>(string query, params object[] parameters) where T : new();

        List<T> QueryAll<T>() where T : new();
        Task<List<T>> QueryAllAsync<T>() where T : new();

        Task<T> QueryAsync<T>(object primaryId) where T : new();

        List<T> Query<T>(Expression<Func<T, bool>> condition) where T : new();
        Task<List<T>> QueryAsync<T>(Expression<Func<T, bool>> condition) where T : new();

        Task<List<T>> QueryAsyncByQuery<T>(string sqlQuery, params object[] args) where T : new();

        /// <summary>
        /// The U type parameter is the key type that sortExpression selects, and the method name
        /// sets the direction of the order.
        /// </summary>
        Task<List<T>> QueryAsyncAscending<T, U>(Expression<Func<T, bool>> condition, Expression<Func<T, U>> sortExpression) where T : new();
        Task<List<T>> QueryAsyncDescending<T, U>(Expression<Func<T, bool>> condition, Expression<Func<T, U>> sortExpression) where T : new();

        /// <summary>
        /// The condition defaults to null and recursive defaults to false, so callers may leave out
        /// both.
        /// </summary>
        Task<List<T>> QueryWithChildrenAsync<T>(Expression<Func<T, bool>> condition = null, bool recursive = false) where T : new();
        Task<T> QueryWithChildrenAsync<T>(object primaryKey, bool recursive = false) where T : new();

        Task InsertAllAsync(IEnumerable<object> objs);
        Task InsertAsync(object obj);

        Task UpdateAsync<T>(T item);
        Task UpdateWithChildrenAsync<T>(T item);

        Task UpdateAllAsync<T>(IEnumerable<T> items);

        Task DeleteAsync<T>(int id);

        Task DeleteAsync<T>(T item);

        Task<int> Count<T>() where T : new();
    }
}
