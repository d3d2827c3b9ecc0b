// Stand-in for the phone's storage APIs: IsolatedStorageSettings, LINQ to SQL on an "isostore:/"
// database file (kept as JSON in .NET's IsolatedStorageFile), and System.Net.HttpUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Data.Linq.Mapping;

namespace System.IO.IsolatedStorage
{
    /// <summary>Key/value settings of the app, saved into the app's isolated storage.</summary>
    public class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings settings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => settings ?? (settings = new IsolatedStorageSettings());

        private IsolatedStorageSettings()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return;
                using (var s = store.OpenFile(FileName, FileMode.Open))
                    foreach (var p in JsonSerializer.Deserialize<Dictionary<string, string[]>>(s))
                        values[p.Key] = JsonSerializer.Deserialize(p.Value[1], Type.GetType(p.Value[0]));
            }
        }

        public object this[string key]
        {
            get => values[key];
            set => values[key] = value;
        }
        public bool Remove(string key) => values.Remove(key);
        public bool TryGetValue<T>(string key, out T value)
        {
            var found = values.TryGetValue(key, out var v) && v is T;
            value = found ? (T)v : default(T);
            return found;
        }

        public void Save()
        {
            var data = values.ToDictionary(p => p.Key, p => new[] { p.Value.GetType().AssemblyQualifiedName, JsonSerializer.Serialize(p.Value, p.Value.GetType()) });
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var s = store.CreateFile(FileName))
                JsonSerializer.Serialize(s, data);
        }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string HtmlDecode(string html) => WebUtility.HtmlDecode(html);
        public static string HtmlEncode(string html) => WebUtility.HtmlEncode(html);
    }
}

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute { }

    public enum AutoSync { Default, Always, Never, OnInsert, OnUpdate }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        /// <summary>
        /// DbType, CanBeNull and AutoSync are kept but never read by this stub's DataContext; in
        /// LINQ to SQL they shape the columns CreateDatabase makes and which values are synced back
        /// after a submit.
        /// </summary>
        public string DbType { get; set; }
        public bool CanBeNull { get; set; } = true;
        public AutoSync AutoSync { get; set; }
    }
}

namespace Microsoft.Phone.Data.Linq.Mapping
{
    /// <summary>
    /// This stub's CreateDatabase creates no index, unlike the phone's, which builds each declared
    /// index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IndexAttribute : Attribute
    {
        public string Columns { get; set; }
        public bool IsUnique { get; set; }
        public string Name { get; set; }
    }
}

namespace System.Data.Linq
{
    /// <summary>
    /// The tables of a database file named by "Data Source=isostore:/name.sdf". Each context reads
    /// the file once; SubmitChanges gives new rows their generated keys and writes every table back.
    /// </summary>
    public class DataContext : IDisposable
    {
        private readonly string file;
        private readonly Dictionary<Type, ITable> tables = new Dictionary<Type, ITable>();
        private Dictionary<string, List<Dictionary<string, JsonElement>>> stored;

        public DataContext(string connectionString)
        {
            var source = connectionString.Split(';').Select(p => p.Split(new[] { '=' }, 2))
                .First(p => p[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))[1].Trim();
            file = source.StartsWith("isostore:", StringComparison.OrdinalIgnoreCase) ? source.Substring(9).TrimStart('/') : source;
        }

        public bool DatabaseExists()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) return store.FileExists(file);
        }

        public void CreateDatabase()
        {
            if (DatabaseExists()) throw new InvalidOperationException("Database already exists.");
            stored = new Dictionary<string, List<Dictionary<string, JsonElement>>>();
            foreach (var t in GetType().GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(Table<>)))
                stored[t.PropertyType.GetGenericArguments()[0].Name] = new List<Dictionary<string, JsonElement>>();
            Write();
        }

        public Table<T> GetTable<T>() where T : class
        {
            if (tables.TryGetValue(typeof(T), out var t)) return (Table<T>)t;
            if (stored == null)
            {
                if (!DatabaseExists()) throw new InvalidOperationException("The database does not exist.");
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var s = store.OpenFile(file, FileMode.Open, FileAccess.Read))
                    stored = JsonSerializer.Deserialize<Dictionary<string, List<Dictionary<string, JsonElement>>>>(s);
            }
            var rows = stored.TryGetValue(typeof(T).Name, out var r) ? r : new List<Dictionary<string, JsonElement>>();
            var table = new Table<T>(rows.Select(row =>
            {
                var item = Activator.CreateInstance<T>();
                foreach (var c in Columns(typeof(T)))
                    if (row.TryGetValue(c.Name, out var v)) c.SetValue(item, v.Deserialize(c.PropertyType));
                return item;
            }));
            tables[typeof(T)] = table;
            return table;
        }

        public void SubmitChanges()
        {
            foreach (var t in tables) t.Value.AcceptInserts(Columns(t.Key).FirstOrDefault(c => c.GetCustomAttribute<ColumnAttribute>().IsDbGenerated));
            foreach (var t in tables)
                stored[t.Key.Name] = t.Value.Rows.Cast<object>().Select(row =>
                    Columns(t.Key).ToDictionary(c => c.Name, c => JsonSerializer.SerializeToElement(c.GetValue(row), c.PropertyType))).ToList();
            Write();
        }

        private void Write()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var s = store.CreateFile(file))
                JsonSerializer.Serialize(s, stored);
        }

        /// <summary>
        /// Only properties are read, so a field marked [Column] is neither loaded nor saved, unlike
        /// LINQ to SQL, which maps fields too.
        /// </summary>
        private static IEnumerable<PropertyInfo> Columns(Type t) => t.GetProperties().Where(p => p.GetCustomAttribute<ColumnAttribute>() != null);

        /// <summary>
        /// Does nothing in this stub; the real DataContext releases its connection here.
        /// </summary>
        public void Dispose() { }
    }

    internal interface ITable
    {
        IList Rows { get; }
        void AcceptInserts(PropertyInfo generatedKey);
    }

    /// <summary>The rows of one table, queried through LINQ over the objects in memory.</summary>
    public class Table<T> : IQueryable<T>, ITable where T : class
    {
        private readonly List<T> rows;
        private readonly List<T> inserts = new List<T>();
        internal Table(IEnumerable<T> rows) { this.rows = rows.ToList(); }

        public void InsertOnSubmit(T entity) => inserts.Add(entity);

        IList ITable.Rows => rows;
        void ITable.AcceptInserts(PropertyInfo key)
        {
            foreach (var e in inserts)
            {
                // Each new row gets the table's largest int key plus one, or 1 for an empty table,
                // rather than a value from the database's identity column.
                if (key != null) key.SetValue(e, rows.Count == 0 ? 1 : rows.Max(r => (int)key.GetValue(r)) + 1);
                rows.Add(e);
            }
            inserts.Clear();
        }

        private IQueryable<T> Query => rows.AsQueryable();
        public Type ElementType => typeof(T);
        public Expression Expression => Query.Expression;
        public IQueryProvider Provider => Query.Provider;
        public IEnumerator<T> GetEnumerator() => rows.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
