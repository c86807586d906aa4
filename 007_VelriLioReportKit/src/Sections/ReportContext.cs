using System.Data;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Writers;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// Everything a section needs to materialize its data: the scope to honor, the branding to
/// apply and the clock to stamp with — plus a per-run cache for repository pulls.
/// </summary>
public sealed class ReportContext
{
    /// <summary>
    /// Both caches are keyed ordinally, so "Scans" and "scans" are separate entries.
    /// </summary>
    private readonly Dictionary<string, DataTable> _cache = new(StringComparer.Ordinal);
    private readonly Dictionary<string, (int Rows, int Columns)> _counts = new(StringComparer.Ordinal);

    public ReportContext(ReportScope scope, ReportBranding? branding = null, DateTime? generatedUtc = null)
    {
        Scope = scope;
        Branding = branding ?? new ReportBranding();
        GeneratedUtc = generatedUtc ?? DateTime.UtcNow;
    }

    public ReportScope Scope { get; }

    public ReportBranding Branding { get; }

    /// <summary>One UTC clock for the whole run so the cover, footers and filenames agree.</summary>
    public DateTime GeneratedUtc { get; }

    /// <summary>
    /// Pulls a table once per run. The same data backs the Excel sheet and the PDF table,
    /// and hosts frequently request both bundles off one scope — without the cache a
    /// combined run would hit the stores once per format.
    /// </summary>
    public DataTable Table(string key, Func<ReportScope, DataTable> factory)
    {
        if (_cache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        // A null result is stored as an empty table, so the factory is not called again this run
        // and callers always get a non-null table.
        var table = factory(Scope) ?? new DataTable();
        _cache[key] = table;
        return table;
    }

    /// <summary>
    /// True row and column counts for a section, asked *before* anything is written.
    /// Uses an already pulled table when there is one, otherwise the section's counter,
    /// whose result is kept for the rest of the run.
    /// </summary>
    public (int Rows, int Columns) Count(
        string key,
        Func<ReportScope, (int Rows, int Columns)> counter)
    {
        // A pulled table wins over a stored count because it is the data that will actually be
        // written.
        if (_cache.TryGetValue(key, out var cached))
        {
            return (cached.Rows.Count, cached.Columns.Count);
        }

        if (_counts.TryGetValue(key, out var counted))
        {
            return counted;
        }

        var result = counter(Scope);
        _counts[key] = result;
        return result;
    }

    /// <summary>Drops cached tables so a later export re-pulls current data.</summary>
    public void InvalidateCache()
    {
        // Counts are cleared with the tables so a later summary cannot report a shape taken from
        // the old data.
        _cache.Clear();
        _counts.Clear();
    }
}
