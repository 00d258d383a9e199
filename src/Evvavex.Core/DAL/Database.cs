/*
 * Holds the campaign's local SQLite database access in one static class. Each call opens its own
 * connection, runs the embedded schema on it, runs one parameterised statement, and disposes the
 * connection. Arguments bind by position as @p0, @p1 and so on, with null and empty strings bound
 * as NULL. Rows map to and from domain objects by matching column names to property names. Save
 * builds on Execute's affected-row count to choose between an update and an insert.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;

namespace Evvavex.Core.DAL
{
    /// <summary>
    /// The campaign's local SQLite database: opens it with Schema.sql applied, and maps rows to and from the
    /// domain classes by column name. Empty strings are stored as NULL.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Read once per process from the embedded resource, then replayed on every connection that
        /// Open makes.
        /// </summary>
        static readonly string schema = new StreamReader(typeof(Database).Assembly.GetManifestResourceStream("Evvavex.Core.DAL.Schema.sql")).ReadToEnd();

        static SqliteConnection Open(string connectionString)
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            // The schema runs on every open, so its statements must succeed against a database
            // that already has the tables.
            Command(connection, schema).ExecuteNonQuery();
            return connection;
        }

        public static int Execute(string connectionString, string sql, params object[] args)
        {
            // Returns the number of rows changed, which Save uses to decide whether an insert is
            // still needed.
            using (var connection = Open(connectionString))
                return Command(connection, sql, args).ExecuteNonQuery();
        }

        public static List<object[]> Rows(string connectionString, string sql, params object[] args)
        {
            var rows = new List<object[]>();
            // Each row becomes an array in column order, with database NULL turned into null.
            Read(connectionString, sql, args, reader =>
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray()));
            return rows;
        }

        public static List<T> Query<T>(string connectionString, string sql, params object[] args) where T : new()
        {
            var items = new List<T>();
            Read(connectionString, sql, args, reader =>
            {
                var item = new T();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // The lookup is by exact column name; a column with no matching property is
                    // skipped and the property keeps its default.
                    PropertyInfo property = typeof(T).GetProperty(reader.GetName(i));
                    if (property != null && !reader.IsDBNull(i))
                        property.SetValue(item, Convert.ChangeType(reader.GetValue(i), property.PropertyType, CultureInfo.InvariantCulture));
                }
                items.Add(item);
            });
            return items;
        }

        /// <summary>Updates the row whose key column holds the item's key, else inserts the item; skipped properties are not written.</summary>
        public static void Save(string connectionString, string table, object item, string key, params string[] skip)
        {
            var columns = Columns(item, skip);
            // The key's value goes after the column values, so with three columns the sets use @p0
            // to @p2 and the key is @p3.
            var values = columns.Select(p => p.GetValue(item)).Concat(new[] { item.GetType().GetProperty(key).GetValue(item) }).ToArray();
            string sets = string.Join(", ", columns.Select((p, i) => p.Name + " = @p" + i));
            // A null key binds as NULL, and "key = NULL" never matches a row, so an item without a
            // key is always inserted.
            if (Execute(connectionString, "update " + table + " set " + sets + " where " + key + " = @p" + columns.Count, values) == 0)
                Insert(connectionString, table, item, skip);
        }

        public static void Insert(string connectionString, string table, object item, params string[] skip)
        {
            var columns = Columns(item, skip);
            Execute(connectionString, "insert into " + table + " (" + string.Join(", ", columns.Select(p => p.Name)) + ") values ("
                + string.Join(", ", columns.Select((p, i) => "@p" + i)) + ")", columns.Select(p => p.GetValue(item)).ToArray());
        }

        static List<PropertyInfo> Columns(object item, string[] skip)
        {
            // Only value types and strings count as columns, so collection properties such as
            // campaign.contacts are never written.
            return item.GetType().GetProperties()
                .Where(p => (p.PropertyType.IsValueType || p.PropertyType == typeof(string)) && !skip.Contains(p.Name)).ToList();
        }

        static void Read(string connectionString, string sql, object[] args, Action<SqliteDataReader> onRow)
        {
            using (var connection = Open(connectionString))
            using (var reader = Command(connection, sql, args).ExecuteReader())
                while (reader.Read())
                    onRow(reader);
        }

        static SqliteCommand Command(SqliteConnection connection, string sql, params object[] args)
        {
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue("@p" + i, args[i] == null || args[i] as string == "" ? DBNull.Value : args[i]);
            return command;
        }
    }
}
