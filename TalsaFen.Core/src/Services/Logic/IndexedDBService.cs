/*
 * Wraps a browser JavaScript module that sets up and saves the app's database file. The module is
 * imported once, lazily, on first use, and InitDatabaseAsync and PersistDatabaseAsync share that
 * one import task. Both methods write any exception to the console and swallow it, so callers
 * never see a failure.
 */
using System.Threading.Tasks;
using System;
using Microsoft.JSInterop;
using System.Threading;
using TalsaFen.Core.Services.Interfaces;
using System.IO;
using System.Text.Json;
using Microsoft.Maui.Controls;

namespace TalsaFen.Core.Services.Logic
{
    public class IndexedDBService : IIndexedDBService
    {
        private readonly Lazy<Task<IJSObjectReference>> _moduleTask;

        public static string FileName = "/database/app.db";

        public IndexedDBService(IJSRuntime jsRuntime)
        {
            if (jsRuntime == null)
            {
                throw new ArgumentNullException(nameof(jsRuntime));
            }
            // Lazy holds off the import until a method first needs the module, so the constructor
            // itself never calls JavaScript.
            _moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>("import", "./js/file.js").AsTask());
        }

        public async Task InitDatabaseAsync()
        {
            try
            {
                var module = await _moduleTask.Value;
                await module.InvokeVoidAsync("mountAndInitializeDb");
                if (!File.Exists(FileName))
                {
                    // Creates an empty file when none exists; Close releases the stream that
                    // File.Create returns.
                    File.Create(FileName).Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
            }
        }

        public async Task PersistDatabaseAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var module = await _moduleTask.Value;
                //corrupting data , set second parameter to false always
                await module.InvokeVoidAsync("syncDatabase", cancellationToken, false);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
            }
        }
    }
}
