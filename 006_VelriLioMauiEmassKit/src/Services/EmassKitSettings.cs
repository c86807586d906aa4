using System.Text.Json;
using Microsoft.Maui.Storage;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>The kit's remembered paths, recent files, switches and saved configurations.</summary>
public interface IEmassKitSettings
{
    string ApOfflinePath { get; set; }
    IReadOnlyList<string> ApOfflineRecentFiles { get; }
    void AddApOfflineRecentFile(string path);

    string TrExportPath { get; set; }
    bool TrExportAutoLoad { get; set; }
    IReadOnlyList<string> TrRecentFiles { get; }
    void AddTrRecentFile(string path);
    void RemoveTrRecentFile(string path);
    bool ExcludeInherited { get; set; }
    bool OfflineSectionExpanded { get; set; }

    string PoamPath { get; set; }
    bool PoamAutoLoad { get; set; }
    IReadOnlyList<string> PoamRecentFiles { get; }
    void AddPoamRecentFile(string path);
    void RemovePoamRecentFile(string path);
    bool PoamDetailExpanded { get; set; }

    string PoamUpdatePath { get; set; }
    IReadOnlyList<string> PoamUpdateRecentFiles { get; }
    void AddPoamUpdateRecentFile(string path);
    void RemovePoamUpdateRecentFile(string path);

    PoamReportConfig LoadPoamReportConfig();
    void SavePoamReportConfig(PoamReportConfig config);
    PoamUpdateDefaults LoadPoamUpdateDefaults();
    void SavePoamUpdateDefaults(PoamUpdateDefaults defaults);
    PriorityConfig LoadPriorityConfig();
    void SavePriorityConfig(PriorityConfig config);

    bool GetDrawerFieldVisible(string tabKey, string name);
    void SetDrawerFieldVisible(string tabKey, string name, bool visible);
}

/// <summary>
/// <see cref="IEmassKitSettings"/> kept in Preferences under the EmassKit.* keys; configurations and
/// recent-file lists are stored as JSON text.
/// </summary>
public sealed class EmassKitSettings : IEmassKitSettings
{
    /// <summary>
    /// Every key gets this prefix. Changing it leaves previously stored values unread.
    /// </summary>
    private const string Prefix = "EmassKit.";
    /// <summary>How many paths a recent-file list keeps.</summary>
    private const int MaxRecent = 10;

    private readonly IPreferences _prefs;

    public EmassKitSettings() : this(Preferences.Default) { }

    /// <summary>
    /// Accepts any IPreferences store; the parameterless constructor uses the platform default.
    /// </summary>
    public EmassKitSettings(IPreferences prefs) => _prefs = prefs;

    public string ApOfflinePath { get => GetString("apoffline.path"); set => SetString("apoffline.path", value); }
    /// <summary>
    /// A missing or unreadable list reads as empty.
    /// </summary>
    public IReadOnlyList<string> ApOfflineRecentFiles => Load<List<string>>("apoffline.recent") ?? [];
    public void AddApOfflineRecentFile(string path) => AddRecent("apoffline.recent", path);

    public string TrExportPath { get => GetString("tr.path"); set => SetString("tr.path", value); }
    /// <summary>
    /// Unset switches default to: auto-load on, exclude inherited off, sections expanded.
    /// </summary>
    public bool TrExportAutoLoad { get => _prefs.Get(Prefix + "tr.autoload", true); set => _prefs.Set(Prefix + "tr.autoload", value); }
    public IReadOnlyList<string> TrRecentFiles => Load<List<string>>("tr.recent") ?? [];
    public void AddTrRecentFile(string path) => AddRecent("tr.recent", path);
    public void RemoveTrRecentFile(string path) => RemoveRecent("tr.recent", path);
    public bool ExcludeInherited { get => _prefs.Get(Prefix + "tr.excludeinherited", false); set => _prefs.Set(Prefix + "tr.excludeinherited", value); }
    public bool OfflineSectionExpanded { get => _prefs.Get(Prefix + "apoffline.expanded", true); set => _prefs.Set(Prefix + "apoffline.expanded", value); }

    public string PoamPath { get => GetString("poam.path"); set => SetString("poam.path", value); }
    public bool PoamAutoLoad { get => _prefs.Get(Prefix + "poam.autoload", true); set => _prefs.Set(Prefix + "poam.autoload", value); }
    public IReadOnlyList<string> PoamRecentFiles => Load<List<string>>("poam.recent") ?? [];
    public void AddPoamRecentFile(string path) => AddRecent("poam.recent", path);
    public void RemovePoamRecentFile(string path) => RemoveRecent("poam.recent", path);
    public bool PoamDetailExpanded { get => _prefs.Get(Prefix + "poam.detailexpanded", true); set => _prefs.Set(Prefix + "poam.detailexpanded", value); }

    public string PoamUpdatePath { get => GetString("poamupdate.path"); set => SetString("poamupdate.path", value); }
    public IReadOnlyList<string> PoamUpdateRecentFiles => Load<List<string>>("poamupdate.recent") ?? [];
    public void AddPoamUpdateRecentFile(string path) => AddRecent("poamupdate.recent", path);
    public void RemovePoamUpdateRecentFile(string path) => RemoveRecent("poamupdate.recent", path);

    public PoamReportConfig LoadPoamReportConfig() => Load<PoamReportConfig>("poamreport.config") ?? new PoamReportConfig();
    public void SavePoamReportConfig(PoamReportConfig config) => Save("poamreport.config", config);
    public PoamUpdateDefaults LoadPoamUpdateDefaults() => Load<PoamUpdateDefaults>("poamupdate.defaults") ?? new PoamUpdateDefaults();
    public void SavePoamUpdateDefaults(PoamUpdateDefaults defaults) => Save("poamupdate.defaults", defaults);
    /// <summary>
    /// Unlike the other configurations, a missing priority config falls back to
    /// PriorityConfig.CreateDefault, not a bare instance.
    /// </summary>
    public PriorityConfig LoadPriorityConfig() => Load<PriorityConfig>("tr.priority") ?? PriorityConfig.CreateDefault();
    public void SavePriorityConfig(PriorityConfig config) => Save("tr.priority", config);

    /// <summary>A drawer field is shown until the user hides it.</summary>
    public bool GetDrawerFieldVisible(string tabKey, string name) => _prefs.Get($"{Prefix}drawer.{tabKey}.{name}", true);
    /// <summary>
    /// Keys take the form EmassKit.drawer.{tabKey}.{name}, so each tab keeps its own visibility per
    /// field.
    /// </summary>
    public void SetDrawerFieldVisible(string tabKey, string name, bool visible) => _prefs.Set($"{Prefix}drawer.{tabKey}.{name}", visible);

    private string GetString(string key) => _prefs.Get(Prefix + key, string.Empty);
    /// <summary>
    /// Null is stored as an empty string, which Load reads back as "not stored".
    /// </summary>
    private void SetString(string key, string? value) => _prefs.Set(Prefix + key, value ?? string.Empty);

    /// <summary>A missing or unreadable value gives null, so the caller's default applies.</summary>
    private T? Load<T>(string key) where T : class
    {
        var json = GetString(key);
        if (json.Length == 0) return null;
        // Only malformed JSON is swallowed. Stored JSON "null" also gives null, so the caller's
        // default applies.
        try { return JsonSerializer.Deserialize<T>(json); }
        catch (JsonException) { return null; }
    }

    private void Save<T>(string key, T value) => SetString(key, JsonSerializer.Serialize(value));

    /// <summary>Puts the path first, once, and keeps the newest <see cref="MaxRecent"/>.</summary>
    private void AddRecent(string key, string path)
    {
        // The match is case-insensitive, so re-adding a path moves it to the front with the new
        // casing. With 10 stored, adding a new path drops the oldest.
        var list = (Load<List<string>>(key) ?? []).Where(p => !string.Equals(p, path, StringComparison.OrdinalIgnoreCase)).Prepend(path).Take(MaxRecent).ToList();
        Save(key, list);
    }

    /// <summary>
    /// Removing a path that is not in the list rewrites the list unchanged.
    /// </summary>
    private void RemoveRecent(string key, string path) =>
        Save(key, (Load<List<string>>(key) ?? []).Where(p => !string.Equals(p, path, StringComparison.OrdinalIgnoreCase)).ToList());
}
