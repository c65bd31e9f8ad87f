/*
 * Lazily opens one shared SQLite connection to Database.db3 in the app's personal folder and hands
 * that same instance to every caller; FileExists checks for the file without opening a connection.
 */
using System;
using System.IO;
using SQLite;

namespace BatteryStatusXamarin.Droid.Helpers
{
    public static class DbConnection
    {
        private static string _dbPath;
        private static string _sqliteFilename = "Database.db3";
        private static string _documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private static SQLiteConnection _connection;
        private static readonly object _connectionLock = new object();

        public static SQLiteConnection Connection 
        { 
            get
            {
                // Two threads reading it first at once still get the one connection.
                lock (_connectionLock)
                {
                    if (_connection==null)
                    {
                        // The path is built once and kept, so FileExists and later reads use the
                        // same value.
                        if (string.IsNullOrEmpty(_dbPath)) _dbPath = Path.Combine(_documentsPath, _sqliteFilename);
                        _connection=new SQLiteConnection(_dbPath,true);
                    }
                }
                return _connection;
            }

            private set
            {
            }
        }

        public static bool FileExists()
        {
            // Builds the same path as Connection, so the file can be checked before any connection
            // exists.
            if (string.IsNullOrEmpty(_dbPath)) _dbPath = Path.Combine(_documentsPath, _sqliteFilename);
            return File.Exists(_dbPath);
        }
    }
}
