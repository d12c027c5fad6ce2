/*
 * Contract supplying synchronous and asynchronous sqlite-net database connections.
 */
using SQLite;

namespace Seldania
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
        SQLiteAsyncConnection GetAsyncConnection();
    }
}
