/*
 * Wraps one SQLite database file for the app, with a synchronous and an asynchronous connection
 * opened on the same path. The constructor opens both and creates the model tables through the
 * synchronous one. The synchronous connection also serves QueryAll and Query. Every other member
 * forwards to the async connection, and the *WithChildren members use SQLiteNetExtensions to load,
 * insert or update related rows together with their parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using Xamarin.Forms;
using System.IO;
using FenbeVel.BaseFormsLibrary.Services;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.Services
{
    public class SQLService : ISQLService
    {
        /// <summary>
        /// The file sits in the folder reported by ILocalStorageService, so that service must be
        /// registered before SQLService is created.
        /// </summary>
        private const string DB_FILE_NAME = "fitmate.db";
        private readonly ILocalStorageService localStorage;
        private readonly SQLiteAsyncConnection asyncConnection;
        private readonly SQLiteConnection connection;

        public SQLService()
        {
            localStorage = DependencyService.Get<ILocalStorageService>();

            // FullMutex serializes use of each connection across threads, and SharedCache lets
            // both connections share one cache on the same file.
            connection = new SQLiteConnection(Path.Combine(localStorage.GetDatabaseFolder(), DB_FILE_NAME), SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache);

            asyncConnection = new SQLiteAsyncConnection(Path.Combine(localStorage.GetDatabaseFolder(), DB_FILE_NAME), SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache);

            Initialize();
        }

        /// <summary>
        /// CreateTable creates each table when it is missing, and repeated calls on an existing
        /// database are harmless. The method always returns true.
        /// </summary>
        public bool Initialize()
        {
            connection.CreateTable<SettingRow>();
            connection.CreateTable<Workout>();
            connection.CreateTable<Exercise>();
            connection.CreateTable<WorkoutHistory>();
            connection.CreateTable<ExerciseHistory>();

            connection.CreateTable<ShadowWorkout>();
            connection.CreateTable<ShadowExercise>();
            connection.CreateTable<ShadowWorkoutHistory>();
            connection.CreateTable<ShadowExerciseHistory>();
            return true;
        }

        public async Task InsertAsync(Object obj)
        {
            // recursively saving all objects contained in the property with one-to-many (OneToMany) relationship
            await asyncConnection.InsertWithChildrenAsync(obj, true);
        }

        public async Task InsertAllAsync(IEnumerable<Object> objs)
        {
            // recursively saving all objects contained in the property with one-to-many (OneToMany) relationship
            await asyncConnection.InsertAllWithChildrenAsync(objs, true);
        }

        public List<T> QueryAll<T>() where T : new()
        {
            return connection.Table<T>().ToList();
        }

        public async Task<List<T>> QueryAllAsync<T>() where T : new()
        {
            return await asyncConnection.Table<T>().ToListAsync();
        }

        public List<T> Query<T>(Expression<Func<T, bool>> condition) where T : new()
        {
            return connection.Table<T>().Where(condition).ToList();
        }

        /// <summary>
        /// GetAsync throws when no row has the key; the catch turns that, and any other error, into
        /// default(T), which is null for classes.
        /// </summary>
        public async Task<T> QueryAsync<T>(Object primaryId) where T : new()
        {
            try
            {
                return await asyncConnection.GetAsync<T>(primaryId);
            }
            catch
            {
                return default;
            }
        }

        public async Task<List<T>> QueryAsync<T>(Expression<Func<T, bool>> condition) where T : new()
        {
            return await asyncConnection.Table<T>().Where(condition).ToListAsync();
        }

        /// <summary>
        /// Runs raw SQL with positional arguments and maps the result columns onto T; it behaves
        /// the same as QueryAsync(string, params object[]).
        /// </summary>
        public async Task<List<T>> QueryAsyncByQuery<T>(string sqlQuery, params object[] args) where T : new()
        {
            return await asyncConnection.QueryAsync<T>(sqlQuery, args);
        }

        /// <summary>
        /// The filter is applied before the ascending sort on the selected key;
        /// QueryAsyncDescending below differs only in the sort direction.
        /// </summary>
        public async Task<List<T>> QueryAsyncAscending<T, U>(Expression<Func<T, bool>> condition, Expression<Func<T, U>> sortExpression) where T : new()
        {
            return await asyncConnection.Table<T>().Where(condition).OrderBy<U>(sortExpression).ToListAsync();
        }

        public async Task<List<T>> QueryAsyncDescending<T, U>(Expression<Func<T, bool>> condition, Expression<Func<T, U>> sortExpression) where T : new()
        {
            return await asyncConnection.Table<T>().Where(condition).OrderByDescending<U>(sortExpression).ToListAsync();
        }

        /// <summary>
        /// With recursive set, related objects of the loaded rows are filled in as well, not only
        /// their direct children.
        /// </summary>
        public async Task<List<T>> QueryWithChildrenAsync<T>(Expression<Func<T, bool>> condition, bool recursive) where T : new()
        {
            return await asyncConnection.GetAllWithChildrenAsync<T>(condition, recursive);
        }

        public async Task<T> QueryWithChildrenAsync<T>(Object primaryKey, bool recursive) where T : new()
        {
            return await asyncConnection.GetWithChildrenAsync<T>(primaryKey, recursive);
        }

        public async Task<List<T>> QueryAsync<T>(string query, params object[] parameters) where T : new()
        {
            return await asyncConnection.QueryAsync<T>(query, parameters);
        }

        public async Task<int> ExecuteAsync(string query, params object[] parameters)
        {
            return await asyncConnection.ExecuteAsync(query, parameters);
        }

        public async Task UpdateAllAsync<T>(IEnumerable<T> items)
        {
            await asyncConnection.UpdateAllAsync(items);
        }

        public async Task UpdateAsync<T>(T item)
        {
            await asyncConnection.UpdateAsync(item);
        }

        public async Task UpdateWithChildrenAsync<T>(T item)
        {
            await asyncConnection.UpdateWithChildrenAsync(item);
        }

        /// <summary>
        /// Deletes by primary key through a one-element id list, so no entity instance is needed.
        /// </summary>
        public async Task DeleteAsync<T>(int id)
        {
            var ids = new List<Object>() { id };
            await asyncConnection.DeleteAllIdsAsync<T>(ids);
        }

        public async Task DeleteAsync<T>(T item)
        {
            await asyncConnection.DeleteAsync(item);
        }

        /// <summary>
        /// Counts all rows of T's table with no filter.
        /// </summary>
        public async Task<int> Count<T>() where T : new() => await asyncConnection.Table<T>().CountAsync();
    }
}
