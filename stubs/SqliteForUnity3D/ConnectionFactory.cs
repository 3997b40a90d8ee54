// Stand-in for the SqliteForUnity3D plug-in: hands on to sqlite-net (package sqlite-net-pcl).
// The SQLite served with it has no cipher, so Key applies nothing and the database file is not encrypted.
using SQLite;

namespace SqliteForUnity3D
{
    public class ConnectionFactory
    {
        public ISQLiteConnection Create(string path) => new SQLiteConnection(path);
    }

    public static class ConnectionExtensions
    {
        public static void Key(this ISQLiteConnection connection, string key) { }
    }
}
