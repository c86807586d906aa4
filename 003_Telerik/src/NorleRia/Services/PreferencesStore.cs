using System.Text.Json;

namespace NorleRia.Services;

/// <summary>
/// <see cref="IPreferencesStore"/> over MAUI Preferences: each value is kept as its JSON text.
/// </summary>
public sealed class PreferencesStore : IPreferencesStore
{
    public T Get<T>(string key, T defaultValue)
    {
        var json = Preferences.Default.Get<string?>(key, null);
        if (json is null) return defaultValue;
        try { return JsonSerializer.Deserialize<T>(json) ?? defaultValue; }
        catch (JsonException) { return defaultValue; }
    }

    public void Set<T>(string key, T value) => Preferences.Default.Set(key, JsonSerializer.Serialize(value));

    public void Remove(string key) => Preferences.Default.Remove(key);
}
