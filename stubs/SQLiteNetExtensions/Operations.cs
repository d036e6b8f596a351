// Stand-in for SQLiteNetExtensions.Async's read and write operations: the [OneToMany] children of an object are
// written with it and read back with it (recursively when asked), through sqlite-net's own connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        public static async Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            List<T> result = null;
            await conn.RunInTransactionAsync(c =>
            {
                var query = c.Table<T>();
                result = (filter == null ? query : query.Where(filter)).ToList();
                foreach (var item in result)
                {
                    Relations.Read(c, item, recursive);
                }
            });
            return result;
        }

        public static async Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : new()
        {
            T result = default;
            await conn.RunInTransactionAsync(c =>
            {
                result = c.Get<T>(pk);
                Relations.Read(c, result, recursive);
            });
            return result;
        }
    }

    public static class WriteOperations
    {
        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false) =>
            conn.RunInTransactionAsync(c => Relations.Insert(c, element, recursive));

        public static Task InsertAllWithChildrenAsync(this SQLiteAsyncConnection conn, IEnumerable elements, bool recursive = false) =>
            conn.RunInTransactionAsync(c =>
            {
                foreach (var element in elements)
                {
                    Relations.Insert(c, element, recursive);
                }
            });

        public static Task UpdateWithChildrenAsync(this SQLiteAsyncConnection conn, object element) =>
            conn.RunInTransactionAsync(c =>
            {
                c.Update(element);
                Relations.LinkChildren(c, element, (child, childMapping) =>
                {
                    if (!IsNew(childMapping.PK.GetValue(child)))
                    {
                        c.Update(child);
                    }
                });
            });

        public static Task DeleteAllIdsAsync<T>(this SQLiteAsyncConnection conn, IEnumerable<object> primaryKeyValues) =>
            conn.RunInTransactionAsync(c =>
            {
                foreach (var id in primaryKeyValues)
                {
                    c.Delete<T>(id);
                }
            });

        internal static bool IsNew(object key) => key == null || Equals(key, 0) || Equals(key, 0L);
    }

    internal static class Relations
    {
        // each [OneToMany] list of the type, with the child's [ForeignKey] property that points back at the type
        static IEnumerable<(PropertyInfo list, OneToManyAttribute relation, Type childType, PropertyInfo foreignKey)> Of(Type type) =>
            from list in type.GetProperties()
            let relation = list.GetCustomAttribute<OneToManyAttribute>()
            where relation != null
            let childType = list.PropertyType.GetGenericArguments()[0]
            let foreignKey = childType.GetProperties().First(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == type)
            select (list, relation, childType, foreignKey);

        /// <summary>
        /// Only [OneToMany] lists are loaded; the library also handles OneToOne, ManyToOne,
        /// ManyToMany and TextBlob relations.
        /// </summary>
        internal static void Read(SQLiteConnection c, object item, bool recursive)
        {
            var key = c.GetMapping(item.GetType()).PK.GetValue(item);
            foreach (var (list, relation, childType, foreignKey) in Of(item.GetType()))
            {
                var childMapping = c.GetMapping(childType);
                var children = c.Query(childMapping, $"SELECT * FROM \"{childMapping.TableName}\" WHERE \"{childMapping.FindColumnWithPropertyName(foreignKey.Name).Name}\" = ?", key);
                var typed = (IList)Activator.CreateInstance(list.PropertyType);
                foreach (var child in children)
                {
                    if (recursive && relation.CascadeOperations.HasFlag(CascadeOperation.CascadeRead))
                    {
                        Read(c, child, true);
                    }
                    typed.Add(child);
                }
                list.SetValue(item, typed);
            }
        }

        internal static void Insert(SQLiteConnection c, object element, bool recursive)
        {
            c.Insert(element);
            LinkChildren(c, element, (child, childMapping) =>
            {
                // This recursion ignores CascadeOperations and inserts any child whose key is
                // null, 0 or 0L, whereas the library cascades inserts only along relations marked
                // CascadeInsert.
                if (recursive && WriteOperations.IsNew(childMapping.PK.GetValue(child)))
                {
                    Insert(c, child, true);
                }
                else
                {
                    c.Update(child);
                }
            });
        }

        // points each child's foreign key at the element, then hands the child on
        internal static void LinkChildren(SQLiteConnection c, object element, Action<object, TableMapping> save)
        {
            var key = c.GetMapping(element.GetType()).PK.GetValue(element);
            foreach (var (list, _, childType, foreignKey) in Of(element.GetType()))
            {
                if (list.GetValue(element) is IEnumerable children)
                {
                    foreach (var child in children.Cast<object>().Where(ch => ch != null))
                    {
                        foreignKey.SetValue(child, key);
                        save(child, c.GetMapping(childType));
                    }
                }
            }
        }
    }
}
