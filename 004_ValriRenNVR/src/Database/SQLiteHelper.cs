/*
 * Static helpers that act on the SQLite table named after the generic type T. The path-based
 * methods each open and dispose their own connection from a database file path.
 * InitTableIfNotExist runs TableExists first and creates the table only when that check fails. The
 * row-id helper takes the caller's open connection instead, because last_insert_rowid is tracked
 * per connection.
 */
using System;
using System.Linq;
using SQLite;

namespace ValriRen.NVR.Database
{
    public static class SQLiteHelper
    {
        /// <summary>
        ///  Create a new table in database if it does not exist.
        /// </summary>
        /// <typeparam name="T">Template type for SQLite table creation</typeparam>
        /// <param name="database">Database full path</param>
        public static void InitTableIfNotExist<T>(string database)
        {
            bool exists = TableExists<T>(database);

            if (!exists)
            {
                using (SQLiteConnection conn = new SQLiteConnection(database))
                {
                    conn.CreateTable<T>();
                }
            }
        }
        /// <summary>
        /// Check whether a table name exists in database
        /// </summary>
        /// <typeparam name="T">Template type for SQLite table creation</typeparam>
        /// <param name="database">Database full path</param>
        /// <returns>Whether a table name exists in database</returns>
        public static bool TableExists<T>(string database)
        {
            bool exists = false;

            try
            {
                // A missing file gives false, so no connection is opened; an exception from this
                // check is swallowed and also counts as missing.
                exists = System.IO.File.Exists(database);
            }
            catch (Exception)
            {
            }

            if (exists)
            {
                using (SQLiteConnection conn = new SQLiteConnection(database))
                {
                    // Matches sqlite_master rows against the bare type name, bound as a parameter;
                    // no matching row makes ExecuteScalar return null.
                    SQLiteCommand cmd = conn.CreateCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=?", typeof(T).Name);
                    exists = cmd.ExecuteScalar<String>() != null;
                }
            }

            return exists;
        }

        /// <summary>
        /// Get the total number of entries (or rows) in database
        /// </summary>
        /// <typeparam name="T">Template type for SQLite table creation</typeparam>
        /// <param name="database">Database full path</param>
        public static long GetRowCount<T>(string database)
        {
            long rows = 0;

            using (SQLiteConnection conn = new SQLiteConnection(database))
            {
                // The count query needs T's table to exist, so call InitTableIfNotExist first.
                rows = new TableQuery<T>(conn).Count();
            }
            return rows;
        }

        /// <summary>
        /// Get the latest auto incremental ID
        /// </summary>
        public static int GetLastAutoIncrementID<T>(SQLiteConnection db)
        {
            int lastID = -1;
            {
                SQLiteCommand cmd = db.CreateCommand("SELECT last_insert_rowid()");
                // Reads the id of the latest insert on this same connection only.
                lastID = cmd.ExecuteScalar<int>();
            }

            return lastID;
        }
    }
}
