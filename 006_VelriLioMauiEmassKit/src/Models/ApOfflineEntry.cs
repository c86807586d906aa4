using System.Text.Json.Serialization;

namespace VelriLio.Maui.EmassKit.Models;

/// <summary>System name and eMASS ID in an offline-mode JSON file's metadata.</summary>
public sealed class ApOfflineSystemInfo
{
    /// <summary>
    /// Property names must match the offline JSON keys exactly, including the casing of "eMASSID".
    /// </summary>
    [JsonPropertyName("SystemName")] public string? SystemName { get; set; }
    [JsonPropertyName("eMASSID")] public string? EmassId { get; set; }
}

/// <summary>One cross-walk → AP mapping as stored in the offline JSON files.</summary>
public sealed class ApOfflineEntry
{
    /// <summary>
    /// The JSON keys are lowercase except "AP"; renaming them breaks existing offline files.
    /// </summary>
    [JsonPropertyName("AP")] public string? Ap { get; set; }
    [JsonPropertyName("frequency")] public string? Frequency { get; set; }
    [JsonPropertyName("status")] public string? Status { get; set; }
    [JsonPropertyName("defaultresult")] public string? DefaultResult { get; set; }
    [JsonPropertyName("comments")] public string? Comments { get; set; }
}
