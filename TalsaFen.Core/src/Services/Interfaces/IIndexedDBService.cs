/*
 * IndexedDB contract with async initialisation and a persist call that takes an optional
 * cancellation token.
 */
namespace TalsaFen.Core.Services.Interfaces;

public interface IIndexedDBService
{
    Task InitDatabaseAsync();
    Task PersistDatabaseAsync(CancellationToken cancellationToken = default);
}
