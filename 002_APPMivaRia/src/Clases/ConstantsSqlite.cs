/*
 * Defines the database file name, open flags and full path that ConexionSQLite uses to open its
 * shared connection.
 */
using SQLite;
using System;
using System.IO;
using Device = Xamarin.Forms.Device;

namespace APP_MivaRia.Clases
{
    public static class ConstantsSqlite
    {
        public const string DatabaseFilename = "MIVARIA.db";

        /// <summary>
        /// ReadWrite with Create opens the file, making it on first run. SharedCache lets
        /// connections in the process share one page cache.
        /// </summary>
        public const SQLiteOpenFlags Flags =
            SQLiteOpenFlags.ReadWrite |
            SQLiteOpenFlags.Create |
            SQLiteOpenFlags.SharedCache;

        /// <summary>
        /// Recomputed on every read by joining the MyDocuments folder with DatabaseFilename.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                return Path.Combine(basePath, DatabaseFilename);
            }
        }
    }
}
