using System;
using System.Collections.Generic;
using System.Data;
using VelriLio.ReportKit.Model;

namespace VelriLio.ReportKit;

/// <summary>
/// Everything a section needs to render: the resolved <see cref="ReportScope"/>, the
/// presentation <see cref="Branding"/>, and a per-composition table cache keyed by section.
///
/// Sections ask the context rather than running their own queries, so once a section is
/// rendered to several outputs (a PDF, an Excel block) the hydration work is done once. The
/// cache belongs to the context instance — never static — so two compositions running
/// concurrently cannot observe each other's data.
/// </summary>
public sealed class ReportContext
{
    /// <summary>
    /// Keys are compared ordinally, so keys that differ only by case get separate entries.
    /// </summary>
    private readonly Dictionary<string, DataTable> _cache = new(StringComparer.Ordinal);

    public ReportContext(ReportScope scope, ReportBranding? branding = null, DateTime? generatedUtc = null)
    {
        Scope = scope;
        Branding = branding ?? new ReportBranding();
        GeneratedUtc = generatedUtc ?? DateTime.UtcNow;
    }

    public ReportScope Scope { get; }
    public ReportBranding Branding { get; }
    public DateTime GeneratedUtc { get; }

    /// <summary>
    /// Memoized table for a known composition key. The factory runs at most once per key for
    /// the lifetime of this context.
    /// </summary>
    public DataTable Table(string key, Func<ReportScope, DataTable> factory)
    {
        // The key is looked up before the factory runs. A second caller with the same key gets the
        // first table even if it passes a different factory.
        if (_cache.TryGetValue(key, out DataTable? cached))
            return cached;

        // Factories may return null; an empty table is cached in its place so renderers
        // never have to check for null.
        DataTable table = factory(Scope) ?? new DataTable();
        // Writes into a plain Dictionary with no lock. Only one thread should use a single context
        // at a time.
        _cache[key] = table;
        return table;
    }

    /// <summary>
    /// Drops memoized tables — use when something other than the scope has changed under a
    /// context that is being reused, so the next render sees fresh data.
    /// </summary>
    public void InvalidateCache() => _cache.Clear();
}
