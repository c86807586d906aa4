namespace NorleRia.Services;

/// <summary>
/// Thin lifecycle wrapper over Microsoft.Maui.Storage.Preferences — registered so
/// tests can swap an in-memory store. Values are stored JSON-encoded, consistent
/// with how SettingsService already persists sub-objects.
/// </summary>
public interface IPreferencesStore
{
    /// <summary>
    /// Returns defaultValue when the key is absent; because values are JSON-encoded, T must
    /// round-trip through System.Text.Json.
    /// </summary>
    T Get<T>(string key, T defaultValue);
    void Set<T>(string key, T value);
    void Remove(string key);
}
