/*
 * Runs SQL on one SQLite file, Database.db in the workspace. A single lazy instance serves every
 * caller. The static constructor picks the native SQLite provider before any connection opens.
 * Initialize creates the four tables. ExecuteNonQuery and ExecuteQuery run one at a time under one
 * lock, and each opens and disposes its own connection. Query rows come back as name-value
 * collections of invariant-culture strings.
 */
using AlvoLio.Storage;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace AlvoLio.Database
{
    /// <summary>
    /// The SQLite database Database.db in the workspace, one query at a time; each query opens its
    /// own connection, unpooled, so no handle on the file outlives it.
    /// </summary>
    public class DatabaseHelper
    {
        public static readonly string Name = "Database.db";

        /// <summary>
        /// Lazy creates the single instance on the first GetInstance call, and its default mode
        /// makes that creation thread-safe.
        /// </summary>
        private static readonly Lazy<DatabaseHelper> Instance = new Lazy<DatabaseHelper>(() => new DatabaseHelper());

        /// <summary>
        /// This lock makes every statement from this process run one after another, whatever thread
        /// calls.
        /// </summary>
        private readonly object locker = new object();

        static DatabaseHelper()
        {
            // A static constructor runs before the type is first used, so the provider is set
            // before any connection is opened.
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
        }

        private DatabaseHelper()
        {
        }

        public static DatabaseHelper GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Opens the database and creates the tables it lacks.
        /// </summary>
        public void Initialize()
        {
            // With IF NOT EXISTS, this can run at every start. A table that already exists is left
            // with the columns it has.
            ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Tables.NOTE + " (id INTEGER PRIMARY KEY, type INTEGER NOT NULL DEFAULT 0, folderId INTEGER NOT NULL DEFAULT 0, creationDate INTEGER NOT NULL DEFAULT 0, modificationDate INTEGER NOT NULL DEFAULT 0, styles TEXT, text TEXT, attachments TEXT DEFAULT '', entityTag TEXT, editedDevice TEXT, pinned INTEGER NOT NULL DEFAULT 0, trashed INTEGER NOT NULL DEFAULT 0, deleted INTEGER NOT NULL DEFAULT 0)");
            ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Tables.FOLDER + " (id INTEGER PRIMARY KEY, type INTEGER NOT NULL DEFAULT 0, categoryId INTEGER NOT NULL DEFAULT 0, ordered INTEGER NOT NULL DEFAULT 0, name TEXT, alias TEXT, pinned INTEGER NOT NULL DEFAULT 0, deletable INTEGER NOT NULL DEFAULT 0)");
            ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Tables.CATEGORY + " (id INTEGER PRIMARY KEY, type INTEGER NOT NULL DEFAULT 0, color TEXT, ordered INTEGER NOT NULL DEFAULT 0, name TEXT, expanded INTEGER NOT NULL DEFAULT 0, deletable INTEGER NOT NULL DEFAULT 0)");
            ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Tables.DRIVE + " (id INTEGER PRIMARY KEY, url TEXT, account TEXT, password TEXT, name TEXT, enabled INTEGER NOT NULL DEFAULT 0, deletable INTEGER NOT NULL DEFAULT 0)");
        }

        public void ExecuteNonQuery(string sql)
        {
            lock (locker)
            {
                using (var connection = OpenConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Each row as column names with their values as strings.
        /// </summary>
        public List<NameValueCollection> ExecuteQuery(string sql)
        {
            var list = new List<NameValueCollection>();
            lock (locker)
            {
                using (var connection = OpenConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new NameValueCollection();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                // A NULL becomes null, and other values become invariant-culture
                                // text: a REAL 1.5 reads "1.5" under any locale. Two columns with
                                // the same name, as in a join, are read back by name as one
                                // comma-joined string.
                                row.Add(reader.GetName(i), reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture));
                            }
                            list.Add(row);
                        }
                    }
                }
            }

            return list;
        }

        private SqliteConnection OpenConnection()
        {
            // With Pooling=False, the file is released when the connection is disposed. The
            // workspace path is read on every call, so a changed workspace is used from the next
            // statement.
            var connection = new SqliteConnection("Data Source=" + Path.Combine(DirectoryHelper.GetWorkspace(), Name) + ";Pooling=False");
            connection.Open();
            return connection;
        }
    }
}
