/*
 * Stores any value in the platform preferences store as a JSON string and reads it back by
 * deserializing to the requested type. Example: Set("n", 5) stores "5", and Get<int>("n") returns
 * 5.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalsaFen.Core.Services.Logic
{
    public class PreferencesStoreClone
    {
        public void Set(string key, object value)
        {
            var serializeObj = JsonConvert.SerializeObject(value);
            if (serializeObj != null && !string.IsNullOrEmpty(serializeObj))
            {
                Microsoft.Maui.Storage.Preferences.Default.Set(key, serializeObj);
            }
        }

        public T Get<T>(string key)
        {
            // A missing key reads as an empty string, so Get returns default(T), for example 0 for
            // int or null for a class.
            var outputObj = default(T);
            var serializeObj = Microsoft.Maui.Storage.Preferences.Default.Get(key, string.Empty);
            if (serializeObj != null && !string.IsNullOrEmpty(serializeObj))
            {
                outputObj = JsonConvert.DeserializeObject<T>(serializeObj);
            }
            return outputObj;
        }

        public void Delete(string key)
        {
            Microsoft.Maui.Storage.Preferences.Default.Remove(key);
        }

        public bool Exists(string key)
        {
            return Microsoft.Maui.Storage.Preferences.Default.ContainsKey(key);
        }

        public void ClearAll()
        {
            Microsoft.Maui.Storage.Preferences.Default.Clear();
        }
    }
}
