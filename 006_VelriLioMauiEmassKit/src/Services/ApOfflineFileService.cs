using System.Text.Json;
using System.Text.Json.Serialization;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Reads and writes the AP Offline file: JSON with the system's name and eMASS ID and one entry per
/// AP tested offline (<see cref="ApOfflineEntry"/>).
/// </summary>
public sealed class ApOfflineFileService
{
    /// <summary>How often an AP is tested.</summary>
    public static readonly IReadOnlyList<string> FrequencyOptions =
        ["Daily", "Weekly", "Monthly", "Quarterly", "Semi-Annually", "Annually", "Every Two Years", "Every Three Years"];

    /// <summary>An offline AP's compliance status.</summary>
    public static readonly IReadOnlyList<string> StatusOptions = ["Compliant", "Non-Compliant", "Not Applicable"];

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private sealed class ApOfflineFile
    {
        [JsonPropertyName("SystemInfo")] public ApOfflineSystemInfo SystemInfo { get; set; } = new();
        [JsonPropertyName("APs")] public List<ApOfflineEntry> Entries { get; set; } = new();
    }

    public async Task<IReadOnlyList<ApOfflineEntry>> LoadAsync(string path) => (await ReadAsync(path)).Entries;

    /// <summary>Replaces the entry with the same AP, or adds it.</summary>
    public async Task AddOrUpdateAsync(string path, ApOfflineEntry entry)
    {
        var file = await ReadAsync(path);
        var at = file.Entries.FindIndex(e => string.Equals(e.Ap, entry.Ap, StringComparison.Ordinal));
        if (at >= 0) file.Entries[at] = entry; else file.Entries.Add(entry);
        await WriteAsync(path, file);
    }

    public async Task RemoveAsync(string path, string? ap)
    {
        var file = await ReadAsync(path);
        file.Entries.RemoveAll(e => string.Equals(e.Ap, ap, StringComparison.Ordinal));
        await WriteAsync(path, file);
    }

    public Task CreateNewAsync(string path, string systemName, string emassId) =>
        WriteAsync(path, new ApOfflineFile { SystemInfo = new ApOfflineSystemInfo { SystemName = systemName, EmassId = emassId } });

    /// <summary>
    /// The date the AP is next due (M/d/yyyy): the last test plus the frequency's interval.
    /// "None" when either is missing or the frequency is not one of <see cref="FrequencyOptions"/>.
    /// </summary>
    public static string CalculateDueForTest(DateTime? lastTested, string? frequency)
    {
        if (lastTested is not { } last) return "None";
        DateTime? due = frequency switch
        {
            "Daily" => last.AddDays(1),
            "Weekly" => last.AddDays(7),
            "Monthly" => last.AddMonths(1),
            "Quarterly" => last.AddMonths(3),
            "Semi-Annually" => last.AddMonths(6),
            "Annually" => last.AddYears(1),
            "Every Two Years" => last.AddYears(2),
            "Every Three Years" => last.AddYears(3),
            _ => null,
        };
        return due?.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture) ?? "None";
    }

    private static async Task<ApOfflineFile> ReadAsync(string path)
    {
        if (!File.Exists(path) || new FileInfo(path).Length == 0) return new ApOfflineFile();
        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<ApOfflineFile>(stream, JsonOptions) ?? new ApOfflineFile();
    }

    private static async Task WriteAsync(string path, ApOfflineFile file)
    {
        await using var stream = File.Create(path);
        await JsonSerializer.SerializeAsync(stream, file, JsonOptions);
    }
}
