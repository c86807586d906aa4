using System;
using System.Collections.Generic;
using System.Linq;

namespace VelriLio.ReportKit.Sections;

/// <summary>
/// The catalogue of report sections available to a deployment.
///
/// Reports are composed from this catalogue, and templates can only reference sections that
/// are registered, so new reports can be assembled from the shipped sections without a code
/// change.
///
/// Sections are resolved by their <see cref="IReportSection.Key"/>, which is also the stable
/// identifier written into saved report definitions. Keys must never be renamed once released.
/// </summary>
public sealed class ReportSectionRegistry
{
    private readonly List<IReportSection> _sections = new();

    public ReportSectionRegistry Add(IReportSection section)
    {
        ArgumentNullException.ThrowIfNull(section);
        // This is an ordinal comparison. Keys that differ only by case are both accepted here and
        // are kept apart by ByKey.
        if (_sections.Any(s => string.Equals(s.Key, section.Key, StringComparison.Ordinal)))
            throw new ArgumentException(
                $"A section with key '{section.Key}' is already registered. " +
                "Keys are referenced by saved templates and must be unique.",
                nameof(section));
        // List order is registration order. All, Categories and the output of Resolve rely on it.
        _sections.Add(section);
        return this;
    }

    /// <summary>The registered sections, in registration order.</summary>
    public IReadOnlyList<IReportSection> All => _sections;

    /// <summary>
    /// Returns null for an unknown key rather than throwing, so Resolve can collect misses.
    /// </summary>
    public IReportSection? ByKey(string key)
        => _sections.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.Ordinal));

    /// <summary>Sections grouped by category, in registration order both within and between groups.</summary>
    public IEnumerable<IGrouping<string, IReportSection>> Categories
        => _sections.GroupBy(s => s.Category, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Resolves the keys a saved template references back to live sections. Keys that no longer
    /// resolve — a section was removed or renamed in a later release — are reported rather than
    /// silently dropped, so a stale template is visible instead of quietly losing content.
    /// </summary>
    public IReadOnlyList<IReportSection> Resolve(IEnumerable<string> keys, out IReadOnlyList<string> unknownKeys)
    {
        // The output follows the order of the template keys. A key that repeats resolves to the
        // same section each time.
        var resolved = new List<IReportSection>();
        var unknown = new List<string>();
        foreach (string key in keys)
        {
            IReportSection? section = ByKey(key);
            if (section is null)
                unknown.Add(key);
            else
                resolved.Add(section);
        }
        // Unknown keys are returned in template order, repeats included. The caller decides
        // whether to fail or warn.
        unknownKeys = unknown;
        return resolved;
    }
}
