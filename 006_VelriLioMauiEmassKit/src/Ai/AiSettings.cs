using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using VelriLio.Maui.EmassKit.Ai;

namespace VelriLio.Maui.EmassKit.Ai;

/// <summary>
/// The AI tab's settings, persisted locally.
///
/// Non-secret settings live in Preferences. The API key lives in SecureStorage — encrypted
/// at rest per platform — under its own key, kept out of Preferences even though the key
/// name itself is still the EmassKit.ai.* namespace.
/// </summary>
public sealed class AiSettings
{
    private const string Prefix = "EmassKit.ai.";
    /// <summary>
    /// The key name shares the prefix but is used only with SecureStorage, never with Preferences.
    /// </summary>
    public const string ApiKeySecureKey = Prefix + "apikey"; // SecureStorage only — see class notes

    private readonly IPreferences _prefs;

    public AiSettings() : this(Preferences.Default) { }

    /// <summary>Exposed for tests so they can supply an isolated IPreferences instead of the shared singleton.</summary>
    public AiSettings(IPreferences prefs)
    {
        _prefs = prefs;
    }

    /// <summary>
    /// Master capability switch for the whole AI capability.
    /// Default OFF: AI stays off until the user enables it. Turning it
    /// off tears the connection down (LlmService.AiEnabled); the provider settings below
    /// persist across the toggle so re-enabling does not mean re-entering everything.
    /// </summary>
    public bool Enabled
    {
        get => _prefs.Get(Prefix + "enabled", false);
        set => _prefs.Set(Prefix + "enabled", value);
    }

    public LlmProvider Provider
    {
        // A missing or unrecognised stored name falls back to OpenAI, so a removed provider value
        // never throws on read.
        get => System.Enum.TryParse(_prefs.Get(Prefix + "provider", string.Empty), out LlmProvider p) ? p : LlmProvider.OpenAI;
        set => _prefs.Set(Prefix + "provider", value.ToString());
    }

    public string Endpoint
    {
        get => _prefs.Get(Prefix + "endpoint", string.Empty);
        set => _prefs.Set(Prefix + "endpoint", value ?? string.Empty);
    }

    public string ModelId
    {
        get => _prefs.Get(Prefix + "modelid", string.Empty);
        set => _prefs.Set(Prefix + "modelid", value ?? string.Empty);
    }

    /// <summary>Which library prompt a drafting field uses. `fieldKey` is an AiFields constant, not caller-defined.</summary>
    public string? GetFieldPromptId(string fieldKey)
    {
        var id = _prefs.Get(Prefix + "field." + fieldKey, string.Empty);
        // An empty stored id reads back as null, which is how an unbound field is represented.
        return string.IsNullOrEmpty(id) ? null : id;
    }

    public void SetFieldPromptId(string fieldKey, string? promptId)
        => _prefs.Set(Prefix + "field." + fieldKey, promptId ?? string.Empty);

    public LlmConnectionSettings LoadConnection() => new()
    {
        Provider = Provider,
        Endpoint = Endpoint,
        ModelId = ModelId,
        // ApiKey deliberately NOT filled from Preferences (never put there) — callers that need it
        // load it via LoadApiKeyAsync().
    };

    public void SaveConnection(LlmConnectionSettings settings)
    {
        System.ArgumentNullException.ThrowIfNull(settings);
        Provider = settings.Provider;
        Endpoint = settings.Endpoint;
        ModelId = settings.ModelId;
        // ApiKey intentionally not persisted here — see class notes; use SaveApiKeyAsync.
    }

    public static async Task<string> LoadApiKeyAsync()
    {
        // A missing key or any store failure both read as an empty string, so callers cannot tell
        // "never saved" from "unreadable".
        try { return await SecureStorage.GetAsync(ApiKeySecureKey) ?? string.Empty; }
        catch { return string.Empty; }
    }

    public static async Task SaveApiKeyAsync(string apiKey)
    {
        try
        {
            // An empty key removes the stored entry instead of saving an empty secret.
            if (string.IsNullOrEmpty(apiKey))
            {
                SecureStorage.Remove(ApiKeySecureKey);
                return;
            }
            await SecureStorage.SetAsync(ApiKeySecureKey, apiKey);
        }
        catch { /* best-effort: a credential-store failure shouldn't crash the app */ }
    }
}
