namespace VelriLio.ReportKit.Sections;

/// <summary>
/// The catalogue a host builds once at startup and offers to users.
///
/// Sections are data, so the library owns none of the choices — the host decides which
/// sections exist, what they are called and where they appear.
/// </summary>
public sealed class ReportSectionRegistry
{
    private readonly List<IReportSection> _sections = new();

    /// <summary>Registers a section. Keys are unique — a saved template references them.</summary>
    public ReportSectionRegistry Add(IReportSection section)
    {
        ArgumentNullException.ThrowIfNull(section);

        // The check is ordinal and case-sensitive, so "Findings" and "findings" can both be
        // registered; ByKey uses the same comparison.
        if (_sections.Any(s => string.Equals(s.Key, section.Key, StringComparison.Ordinal)))
        {
            throw new ArgumentException(
                $"A section with key '{section.Key}' is already registered. Keys are referenced by saved templates and must be unique.",
                nameof(section));
        }

        _sections.Add(section);
        // Returning the registry lets a host chain Add calls at startup.
        return this;
    }

    /// <summary>Every registered section in registration order (the default catalogue order).</summary>
    public IReadOnlyList<IReportSection> All => _sections;

    /// <summary>Looks a section up by key; null when unknown.</summary>
    public IReportSection? ByKey(string key)
        => _sections.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.Ordinal));

    /// <summary>
    /// Sections grouped by category, categories in first-registered order — what a host
    /// renders as grouped checkbox panels.
    /// </summary>
    public IEnumerable<System.Linq.IGrouping<string, IReportSection>> Categories
        => _sections.GroupBy(
                s => s.Category,
                StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Resolves a saved template's keys to sections, in the template's own order, dropping
    /// keys this registry does not know.
    ///
    /// Dropping is deliberate: templates travel between builds and a section may have been
    /// retired. Use <paramref name="unknownKeys"/> to tell the operator what was skipped
    /// rather than failing the run over it.
    /// </summary>
    public IReadOnlyList<IReportSection> Resolve(
        IEnumerable<string> keys,
        out IReadOnlyList<string> unknownKeys)
    {
        var resolved = new List<IReportSection>();
        var unknown = new List<string>();

        // Keys are resolved in the template's order, and a key listed twice yields its section
        // twice.
        foreach (var key in keys)
        {
            // Each lookup scans the registered list, so resolving costs one pass per key.
            var section = ByKey(key);
            if (section is null)
            {
                unknown.Add(key);
            }
            else
            {
                resolved.Add(section);
            }
        }

        // Both lists are empty when keys is empty.
        unknownKeys = unknown;
        return resolved;
    }
}
