// Stands in for MAUI's platform Preferences: values kept in a JSON file in the app data folder.
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace MauiLinux;

public class LinuxPreferences : IPreferences
{
    readonly string file;
    readonly Dictionary<string, Dictionary<string, string>> stores;

    public LinuxPreferences(string file)
    {
        this.file = file;
        stores = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))
            : new();
    }

    Dictionary<string, string> Store(string sharedName)
    {
        sharedName ??= "";
        if (!stores.TryGetValue(sharedName, out var store))
            stores[sharedName] = store = new();
        return store;
    }

    void Save() => File.WriteAllText(file, JsonSerializer.Serialize(stores));

    public bool ContainsKey(string key, string sharedName = null)
    {
        lock (stores) return Store(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string sharedName = null)
    {
        lock (stores) { if (Store(sharedName).Remove(key)) Save(); }
    }

    public void Clear(string sharedName = null)
    {
        lock (stores) { Store(sharedName).Clear(); Save(); }
    }

    /// <summary>
    /// Accepts any value Convert.ToString can render, and Get reads back any type
    /// Convert.ChangeType can parse, unlike MAUI's Preferences, which throws NotSupportedException
    /// for types other than its supported primitives, string, DateTime and DateTimeOffset.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null)
    {
        lock (stores)
        {
            if (value is null)
                Store(sharedName).Remove(key);
            else
                Store(sharedName)[key] = value switch
                {
                    DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                    DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
                    _ => Convert.ToString(value, CultureInfo.InvariantCulture)
                };
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        string text;
        lock (stores)
            if (!Store(sharedName).TryGetValue(key, out text))
                return defaultValue;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        object value = type == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
            : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        return (T)value;
    }
}
