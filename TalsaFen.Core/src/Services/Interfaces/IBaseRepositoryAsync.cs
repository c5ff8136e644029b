/*
 * SQLite repository base over a settable sqlite-net async connection, with a synchronous
 * InitDatabase and insert, update, delete, query and scalar calls that take untyped objects.
 */
using SQLite;

namespace TalsaFen.Core.Services.Interfaces;

public interface IBaseRepositoryAsync
{
    SQLiteAsyncConnection Conn { get; set; }
    void InitDatabase();
    Task<int> DeleteValueAsync(object e);
    Task<bool> ExecuteScalarCommand(string command);
    /// <summary>
    /// The new() constraint lets query rows be materialised as fresh T instances.
    /// </summary>
    Task<List<T>> GetQueryAsync<T>(string query) where T : new();
    Task<int> InsertAllValuesAsync(IEnumerable<object> e);
    Task<int> InsertOrReplaceAllValuesAsync(IEnumerable<object> e);
    Task<int> InsertValueAsync(object e);
    Task<int> UpdateValueAsync(object e);
}
