/*
 * Wraps one SQLite async connection to a database file in the app data directory and creates all
 * seventeen model tables when the object is built. Each public data method forwards to that
 * connection and turns any thrown exception into a sentinel result: null for queries, -1 for
 * integer methods and false for raw commands. Callers must therefore check return values instead
 * of catching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;
using SQLite;

namespace TalsaFen.Core.Services.Logic;

public class BaseRepositoryAsync : IBaseRepositoryAsync
{
    public SQLiteAsyncConnection Conn { get; set; }

    /// <summary>
    /// ReadWrite with Create opens the file and creates it on first run, while SharedCache lets
    /// connections in the process share one cache.
    /// </summary>
    private const SQLiteOpenFlags Flags =
        SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;

    public BaseRepositoryAsync()
    {
        InitDatabase();
    }

    public void InitDatabase()
    {
        // Conn is publicly settable, so a connection that is already assigned is kept and the
        // tables are not created again.
        if (Conn != null)
            return;

        var path = Path.Combine(FileSystem.AppDataDirectory, "Reptile.db3");
        Conn = new SQLiteAsyncConnection(path, Flags);
        InstantiateDatabase();
    }

    private void InstantiateDatabase()
    {
        // If table creation fails, the error stops here and Conn stays set even though tables may
        // be missing, so later calls fail and return their sentinels.
        try
        {
            CreateTables();
        }
        catch (Exception e)
        {
        }
    }

    private void CreateTables()
    {
        // The constructor waits for every table, so no query runs before its table exists.
        Task.WaitAll(
        Conn.CreateTableAsync<Article>(),
        Conn.CreateTableAsync<Layout>(),
        Conn.CreateTableAsync<LayoutWidget>(),
        Conn.CreateTableAsync<ContentVersion>(),
        Conn.CreateTableAsync<Folder>(),
        Conn.CreateTableAsync<Image>(),
        Conn.CreateTableAsync<Settings>(),
        Conn.CreateTableAsync<Tag>(),
        Conn.CreateTableAsync<Theme>(),
        Conn.CreateTableAsync<Topic>(),
        Conn.CreateTableAsync<Widget>(),
        Conn.CreateTableAsync<ThemeToIssue>(),
        Conn.CreateTableAsync<ArticleExceptionOrder>(),
        Conn.CreateTableAsync<BookMark>(),
        Conn.CreateTableAsync<MergedPublications>(),
        Conn.CreateTableAsync<ContentReference>(),
        Conn.CreateTableAsync<AppUser>());
    }

    /// <summary>
    /// Null means an error happened, which is different from the empty list returned when no rows
    /// match.
    /// </summary>
    public async Task<List<T>> GetQueryAsync<T>(string query) where T : new()
    {
        try
        {
            return await Conn.QueryAsync<T>(query);
        }
        catch (Exception e)
        {
            return null;
        }
    }

    public async Task<int> InsertValueAsync(object e)
    {
        try
        {
            return await Conn.InsertAsync(e);
        }
        catch (Exception exception)
        {
            return -1;
        }
    }

    public async Task<int> InsertAllValuesAsync(IEnumerable<object> e)
    {
        try
        {
            return await Conn.InsertAllAsync(e);
        }
        catch (Exception exception)
        {
            return -1;
        }
    }

    public async Task<int> InsertOrReplaceAllValuesAsync(IEnumerable<object> e)
    {
        try
        {
            // Rows are written one call at a time with no shared transaction, so if the third of
            // five fails, the first two stay written and -1 is returned.
            foreach (var o in e)
            {
                await Conn.InsertOrReplaceAsync(o);
            }

            // Returns 1 for any success, including an empty sequence, rather than the row count
            // the other insert methods give.
            return 1;
        }
        catch (Exception exception)
        {
            return -1;
        }
    }


    public async Task<int> UpdateValueAsync(object e)
    {
        try
        {
            return await Conn.UpdateAsync(e);
        }
        catch (Exception exception)
        {
            return -1;
        }
    }

    /// <summary>
    /// Only success or failure is reported, and the affected-row count from ExecuteAsync is
    /// dropped.
    /// </summary>
    public async Task<bool> ExecuteScalarCommand(string command)
    {
        try
        {
            await Conn.ExecuteAsync(command);
            return true;
        }
        catch (Exception exception)
        {
            return false;
        }
    }

    public async Task<int> DeleteValueAsync(object e)
    {
        try
        {
            return await Conn.DeleteAsync(e);
        }
        catch (Exception exception)
        {
            return -1;
        }
    }
}
