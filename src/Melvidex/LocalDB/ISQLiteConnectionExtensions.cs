/*
 * Adds a TryInsert extension that inserts a row and turns an SQLiteException into its result code
 * instead of throwing, returning OK on success.
 */
using SqliteForUnity3D;

namespace Melvidex.LocalDB
{
    public static class ISQLiteConnectionExtensions
    {
        public static SQLite3.Result TryInsert(this ISQLiteConnection connection, object obj)
        {
            try
            {
                connection.Insert(obj);
                return SQLite3.Result.OK;
            }
            catch(SQLiteException e)
            {
                return e.Result;
            }
        }
    }
}
