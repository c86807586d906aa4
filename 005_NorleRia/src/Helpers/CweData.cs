using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NorleRia.Services;

namespace NorleRia.Helpers;

/// <summary>One mitigation, grouped by lifecycle phase (Implementation / Requirements /
/// Architecture and Design / Testing / …).</summary>
public sealed class CweMitigation
{
    [JsonPropertyName("phase")] public string Phase { get; set; } = string.Empty;
    [JsonPropertyName("description")] public string Description { get; set; } = string.Empty;
}

public sealed class CweEntry
{
    [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;          // full MITRE name
    [JsonPropertyName("short")] public string Short { get; set; } = string.Empty;        // friendly label
    [JsonPropertyName("description")] public string Description { get; set; } = string.Empty;
    [JsonPropertyName("consequences")] public List<string> Consequences { get; set; } = new();
    [JsonPropertyName("mitigations")] public List<CweMitigation> Mitigations { get; set; } = new();
}

/// <summary>The packaged/distilled file: source metadata + a map keyed by numeric CWE id ("79").</summary>
public sealed class CweFile
{
    [JsonPropertyName("meta")] public ReferenceMeta? Meta { get; set; }
    [JsonPropertyName("items")] public Dictionary<string, CweEntry> Items { get; set; } = new();
}

/// <summary>
/// Shared, offline-first lookup of CWE descriptions + consequences + mitigations. The shipped
/// file is MITRE content and is never fetched at runtime — a user-imported MITRE CWE
/// XML (or zip) can be distilled on-device to refresh it.
/// </summary>
public static class CweData
{
    /// <summary>App-data override filename (also the packaged file's name).</summary>
    public const string FileName = "cwe-data.json";

    public static bool IsLoaded { get; private set; }
    public static ReferenceMeta? Meta { get; private set; }
    private static Dictionary<string, CweEntry> _map = new();

    public static string OverridePath(IResourceLoader res) => Path.Combine(res.AppDataDirectory, FileName);

    /// <summary>Loads the app-data override if present, else the packaged file. Tolerant.</summary>
    public static async Task LoadAsync(IResourceLoader res)
    {
        try
        {
            CweFile? file;
            // A file in app data takes precedence over the packaged copy, so an import replaces
            // the shipped data until that file is deleted.
            if (File.Exists(OverridePath(res)))
            {
                using var fs = File.OpenRead(OverridePath(res));
                file = await JsonSerializer.DeserializeAsync<CweFile>(fs);
            }
            else
            {
                using var s = await res.OpenPackagedFileAsync(FileName);
                file = await JsonSerializer.DeserializeAsync<CweFile>(s);
            }
            // The map, metadata and flag are replaced together, and only when Items parsed; a null
            // or broken file leaves the previous state in place.
            if (file?.Items != null) { _map = file.Items; Meta = file.Meta; IsLoaded = true; }
        }
        catch { /* keep whatever we had */ }
    }

    /// <summary>The user refresh path: distill a MITRE CWE XML (or its .zip) and save it as the override.</summary>
    public static async Task ImportAsync(IResourceLoader res, string sourcePath)
    {
        // XML parsing runs on a worker thread so a large CWE file doesn't block the caller.
        var file = await Task.Run(() => Distill(sourcePath));
        // An empty result throws before anything is written, so a wrong file never replaces a
        // working override.
        if (file.Items.Count == 0)
            throw new InvalidDataException("No CWE weaknesses found — is this MITRE's CWE XML (or its .zip)?");
        await using (var outFs = File.Create(OverridePath(res)))
            await JsonSerializer.SerializeAsync(outFs, file);
        // Reloading picks up the new override at once, so Get and Label see imported data without
        // a restart.
        await LoadAsync(res);
    }

    /// <summary>Reads the XML (handling the zip wrapper), extracts weaknesses, distills.</summary>
    public static CweFile Distill(string sourcePath)
    {
        if (sourcePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            using var archive = ZipFile.OpenRead(sourcePath);
            // Only the first entry ending in ".xml" is read; any other entries in the archive are
            // ignored.
            var entry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                        ?? throw new InvalidDataException("No .xml entry inside the CWE zip.");
            using var s = entry.Open();
            return DistillXml(s);
        }
        using var fs = File.OpenRead(sourcePath);
        return DistillXml(fs);
    }

    private static CweFile DistillXml(Stream xmlStream)
    {
        var doc = XDocument.Load(xmlStream);
        var root = doc.Root ?? throw new InvalidDataException("Empty XML.");
        // Elements are looked up in the root's default namespace, so element names match whichever
        // namespace the document declares.
        XNamespace ns = root.GetDefaultNamespace();

        var items = new Dictionary<string, CweEntry>();
        foreach (var w in doc.Descendants(ns + "Weakness"))
        {
            var id = (string?)w.Attribute("ID") ?? "";
            // Weaknesses without an ID are skipped, since the map is keyed by that ID.
            if (id.Length == 0) continue;
            var name = (string?)w.Attribute("Name") ?? "";
            var entry = new CweEntry
            {
                Name = name,
                Short = ShortLabel(w, ns, name),
                Description = Clean(w.Element(ns + "Description")?.Value),
            };
            var cons = w.Element(ns + "Common_Consequences");
            if (cons != null)
                foreach (var c in cons.Elements(ns + "Consequence"))
                {
                    var scope = string.Join("/", c.Elements(ns + "Scope").Select(x => x.Value));
                    var impact = string.Join(", ", c.Elements(ns + "Impact").Select(x => x.Value));
                    // A consequence reads "Scope: Impact"; with no impact it is just the scopes,
                    // e.g. "Confidentiality/Integrity".
                    var line = Clean(string.IsNullOrEmpty(impact) ? scope : $"{scope}: {impact}");
                    if (line.Length > 0) entry.Consequences.Add(line);
                }
            var mits = w.Element(ns + "Potential_Mitigations");
            if (mits != null)
                foreach (var m in mits.Elements(ns + "Mitigation"))
                {
                    var phase = string.Join("/", m.Elements(ns + "Phase").Select(x => x.Value));
                    var desc = Clean(m.Element(ns + "Description")?.Value);
                    // Mitigations with no description are dropped; the phase may be empty, and
                    // Detail then prints it without brackets.
                    if (desc.Length > 0) entry.Mitigations.Add(new CweMitigation { Phase = Clean(phase), Description = desc });
                }
            // A repeated ID overwrites the earlier entry, so the last occurrence in the document
            // wins.
            items[id] = entry;          // keyed by the bare numeric id ("79")
        }

        return new CweFile
        {
            Meta = new ReferenceMeta
            {
                Source = "MITRE CWE",
                Version = (string?)root.Attribute("Version") ?? "",
                Date = (string?)root.Attribute("Date") ?? "",
                Count = items.Count,
            },
            Items = items,
        };
    }

    /// <summary>The friendly short label. Title names end "… ('SQLi')", so pull that quoted part;
    /// otherwise the "Common-Name" alternate term; otherwise the full name.</summary>
    private static string ShortLabel(XElement weakness, XNamespace ns, string name)
    {
        // Matches a single-quoted name in parentheses at the end of the name, e.g. "... ('SQL
        // Injection')" gives "SQL Injection".
        var m = Regex.Match(name, @"\('([^']+)'\)\s*$");
        if (m.Success) return m.Groups[1].Value;
        var term = weakness.Element(ns + "Alternate_Terms")?.Elements(ns + "Alternate_Term")
            .FirstOrDefault(t => HasRole(t, ns, "Common-Name") && !HasRole(t, ns, "Acronym") && !HasRole(t, ns, "Abbreviation"))
            ?.Element(ns + "Term")?.Value;
        if (!string.IsNullOrWhiteSpace(term)) return Clean(term);
        return name;
    }

    internal static bool HasRole(XElement term, XNamespace ns, string role)
        => term.Elements(ns + "Role").Any(r => r.Value.Trim() == role);

    private static string Clean(string? s) => string.IsNullOrEmpty(s) ? string.Empty : Regex.Replace(s, @"\s+", " ").Trim();

    /// <summary>
    /// Strips a "CWE-" prefix in any case, so "cwe-79", "CWE-79" and "79" all key the same entry.
    /// </summary>
    private static string Norm(string id) => id.StartsWith("CWE-", StringComparison.OrdinalIgnoreCase) ? id[4..].Trim() : id.Trim();

    /// <summary>Look up by any "79" / "CWE-79" form; null if absent.</summary>
    public static CweEntry? Get(string id) => _map.TryGetValue(Norm(id), out var e) ? e : null;

    /// <summary>Short label for a chip or the left list: "CWE-79 Cross-Site Scripting", falling
    /// back to the bare id.</summary>
    public static string Label(string id)
    {
        var n = Norm(id);
        var e = Get(n);
        return e is not null && !string.IsNullOrWhiteSpace(e.Short) ? $"CWE-{n} {e.Short}" : $"CWE-{n}";
    }

    /// <summary>The Detail panel text: each CWE's description, consequences, and mitigations.</summary>
    public static string Detail(IEnumerable<string> ids)
    {
        var sb = new StringBuilder();
        foreach (var raw in ids)
        {
            var n = Norm(raw);
            var e = Get(n);
            // A blank line separates entries; it is added before every entry except the first, so
            // the text never begins with a gap.
            if (sb.Length > 0) sb.AppendLine().AppendLine();
            // Unknown IDs still appear as a bare "CWE-n" line, so no requested ID silently
            // vanishes.
            if (e is null) { sb.Append($"CWE-{n}"); continue; }

            sb.AppendLine($"CWE-{n}: {e.Short}");
            if (!string.IsNullOrWhiteSpace(e.Description)) sb.AppendLine(e.Description);
            if (e.Consequences.Count > 0)
            {
                sb.AppendLine().AppendLine("Consequences:");
                foreach (var c in e.Consequences) sb.AppendLine($"  • {c}");
            }
            if (e.Mitigations.Count > 0)
            {
                sb.AppendLine().AppendLine("Potential mitigations:");
                foreach (var m in e.Mitigations)
                    sb.AppendLine(string.IsNullOrWhiteSpace(m.Phase) ? $"  • {m.Description}" : $"  • [{m.Phase}] {m.Description}");
            }
        }
        // Every section ends with a newline, so the trailing whitespace is trimmed from the whole
        // result.
        return sb.ToString().TrimEnd();
    }
}
