/*
 * Passes values by key straight through to Blazored local storage, leaving serialization and any
 * failure to ILocalStorageService; GetDataAsync returns whatever that service yields for the key.
 */
using System;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;

namespace TalsaFen.Core.Services.Logic
{
    public class WebLocalStorageService
    {
        private readonly ILocalStorageService _localStorage;
        public WebLocalStorageService(ILocalStorageService localStorage)
        {
            _localStorage = localStorage;
        }
        public async Task SaveDataAsync<T>(string Key, T value)
        {
            await _localStorage.SetItemAsync<T>(Key, value);
        }

        public async Task<T> GetDataAsync<T>(string Key)
        {
            return await _localStorage.GetItemAsync<T>(Key);
        }

        public async Task ClearDataAsync<T>(string Key)
        {
            await _localStorage.RemoveItemAsync(Key);
        }
    }
}
