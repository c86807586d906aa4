#nullable enable

using System.Linq;
using System.Net;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Whether this update project still matches the project that is loaded.
///
/// A POA&amp;M update is tied to one eMASS system by three things: the
/// <see cref="PoamUpdateProject"/> stamp, the POA&amp;M item IDs it corrects,
/// and the host names in its items. Nothing else ties them together, so
/// loading another project's scans or POA&amp;M leaves the whole update pointed
/// at that project, and every trial, the Add list and the export quietly
/// change underneath you.
///
/// The checks run in the order a wrong load produces the evidence:
///
///   1. The stamp. If the update has been used before, eMASS has already named
///      the system it is for. That is stronger than anything in the file,
///      because the user cannot have mistyped it.
///   2. The POA&amp;M item IDs. Each correction carries the identifier eMASS
///      printed for it. If none of those identifiers is in the loaded
///      workbook, the update is for a different POA&amp;M.
///   3. The hosts. A host could share a name across systems, so this is the
///      weakest of the three checks.
/// </summary>
public static class PoamUpdateProjectCheck
{
    public static ProjectCheckResult Evaluate(
        PoamUpdateProject? stamp,
        IReadOnlyList<PoamUpdateItem> items,
        LoadedPoamInfo? poam,
        IReadOnlyCollection<string>? scannedHosts)
    {
        ArgumentNullException.ThrowIfNull(items);

        List<ProjectCheckLine> lines = [];
        var canLink = false;

        if (poam is null)
        {
            lines.Add(new ProjectCheckLine(ProjectCheckLevel.Warning,
                "No eMASS POA&M is loaded. Corrections, the Add list and the export all compare " +
                "against it, so load this project's POA&M before using them."));
        }
        else
        {
            var nameClash = Differs(stamp?.SystemName, poam.SystemName);
            var registrationClash = Differs(stamp?.ItRegistration, poam.ItRegistration);

            if (nameClash)
            {
                lines.Add(new ProjectCheckLine(ProjectCheckLevel.Error,
                    $"This update was built for \"{stamp!.SystemName!.Trim()}\", but the loaded POA&M " +
                    $"is for \"{poam.SystemName.Trim()}\". Check you have the right project's files loaded."));
            }
            else if (registrationClash)
            {
                lines.Add(new ProjectCheckLine(ProjectCheckLevel.Error,
                    $"This update was built for IT registration {stamp!.ItRegistration!.Trim()}, but the " +
                    $"loaded POA&M is registration {poam.ItRegistration!.Trim()}."));
            }

            // Only an update that is referenced nowhere in the loaded POA&M is
            // conclusive on its own. One that references a few items the POA&M
            // lost since it was started is normal, so that is a warning.
            var (referenced, missing) = CountReferences(items, poam.ItemIds);
            // Requiring referenced > 0 keeps an update with no referenced IDs from being reported
            // as another project's POA&M. With 3 referenced and 3 missing this is an error; with 3
            // referenced and 1 missing it is the warning below.
            if (referenced > 0 && missing == referenced)
            {
                lines.Add(new ProjectCheckLine(ProjectCheckLevel.Error,
                    referenced == 1
                        ? "The POA&M item this update changes is not in the loaded POA&M. This looks like " +
                          "another project's POA&M."
                        : $"None of the {referenced} POA&M items this update changes are in the loaded POA&M. " +
                          "This looks like another project's POA&M."));
            }
            else if (missing > 0)
            {
                lines.Add(new ProjectCheckLine(ProjectCheckLevel.Warning,
                    $"{missing} of the {referenced} POA&M items this update changes are not in the loaded " +
                    "POA&M. They may have been closed or removed in eMASS since this update was started."));
            }

            // Linking is offered only when the loaded POA&M names a system and the stamp is either
            // absent or clashes with it. A matching stamp never offers a relink, and neither does
            // a stamp with a blank name or registration, because Differs treats blank as no clash.
            canLink = !IsBlank(poam.SystemName) && (stamp is null || nameClash || registrationClash);
        }

        var hosts = HostsIn(items);
        // An empty scan list gets the same warning as none loaded, and then no host comparison is
        // made.
        if (scannedHosts is null || scannedHosts.Count == 0)
        {
            lines.Add(new ProjectCheckLine(ProjectCheckLevel.Warning,
                "No scans are loaded, so the Add list and the corrections have nothing to compare with."));
        }
        else if (hosts.Count > 0)
        {
            var known = KnownHosts(scannedHosts);
            // Each update host is tried as written and as its short name. Because KnownHosts also
            // stores the short name of every scanned host, "web01" and "web01.corp.mil" match in
            // either direction.
            var found = hosts.Count(h => known.Contains(h) || known.Contains(ShortName(h)));

            lines.Add(found == 0
                ? new ProjectCheckLine(ProjectCheckLevel.Error,
                    $"None of the {hosts.Count} hosts in this update are in the loaded scans. " +
                    "These may be another project's scans.")
                : new ProjectCheckLine(ProjectCheckLevel.Info,
                    $"{found} of the {hosts.Count} hosts in this update are in the loaded scans."));
        }

        // This relies on the ProjectCheckLevel values being ordered by severity, so Max picks the
        // worst line. With no lines at all the result is Ok.
        var level = lines.Count == 0
            ? ProjectCheckLevel.Ok
            : lines.Max(l => l.Level)!;

        return new ProjectCheckResult(lines, level, canLink);
    }

    /// <summary>
    /// The check to use while the stamp is being fixed. The stamp is allowed to
    /// be wrong: relinking exists so a user who picked the wrong project, or
    /// set up an update before the stamp existed, is not stuck.
    /// </summary>
    public static bool CanAutoLink(
        PoamUpdateProject? stamp,
        IReadOnlyList<PoamUpdateItem> items,
        LoadedPoamInfo? poam)
    {
        if (stamp is not null || poam is null || IsBlank(poam.SystemName))
        {
            return false;
        }

        var (referenced, missing) = CountReferences(items, poam.ItemIds);
        // This mirrors the error rule in Evaluate. Linking is refused only when every referenced
        // item is missing, so an update that references nothing can still be linked.
        return referenced == 0 || missing < referenced;
    }

    /// <summary>
    /// Name and registration are trimmed before storage; the file name is kept as given.
    /// </summary>
    public static PoamUpdateProject StampFrom(LoadedPoamInfo poam, DateTime nowUtc) =>
        new()
        {
            SystemName = poam.SystemName?.Trim(),
            ItRegistration = poam.ItRegistration?.Trim(),
            PoamFileName = poam.FileName,
            LinkedUtc = nowUtc,
        };

    /// <summary>
    /// How many items reference a POA&amp;M item ID, and how many of those are
    /// not in the loaded POA&amp;M. <see cref="PoamUpdateItem.EmassId"/> and
    /// <see cref="PoamUpdateItem.PoamItemId"/> are interchangeable spellings of
    /// the same eMASS identifier, so either one counts.
    /// </summary>
    private static (int Referenced, int Missing) CountReferences(
        IReadOnlyList<PoamUpdateItem> items,
        IReadOnlyCollection<string> loadedIds)
    {
        // A set passed in keeps its own comparer, so the case rule comes from the caller. Only a
        // plain collection gets the case-insensitive set built here.
        var loaded = loadedIds as IReadOnlySet<string> ?? new HashSet<string>(loadedIds, StringComparer.OrdinalIgnoreCase);
        var referenced = 0;
        var missing = 0;

        foreach (var item in items)
        {
            // Keep items are not counted, so they neither confirm nor contradict the loaded POA&M.
            if (item.Action == PoamUpdateAction.Keep)
            {
                continue;
            }

            var keys = new[] { item.EmassId, item.PoamItemId }
                .Where(k => !IsBlank(k))
                .Select(k => k!.Trim())
                .ToList();
            if (keys.Count == 0)
            {
                continue;
            }

            referenced++;
            // One matching spelling is enough. An item with EmassId "12" and PoamItemId "X" counts
            // as present if either one is loaded.
            if (!keys.Any(loaded.Contains))
            {
                missing++;
            }
        }

        return (referenced, missing);
    }

    private static HashSet<string> HostsIn(IReadOnlyList<PoamUpdateItem> items)
    {
        var hosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in items)
        {
            // Close items are left out of the host check, so hosts that only appear on items being
            // closed never raise the error.
            if (item.Action == PoamUpdateAction.Close || IsBlank(item.DevicesAffected))
            {
                continue;
            }

            foreach (var host in item.DevicesAffected!.Split(
                HostSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                hosts.Add(host);
            }
        }

        return hosts;
    }

    private static HashSet<string> KnownHosts(IReadOnlyCollection<string> scanned)
    {
        var hosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var host in scanned)
        {
            if (IsBlank(host))
            {
                continue;
            }

            var trimmed = host.Trim();
            hosts.Add(trimmed);
            hosts.Add(ShortName(trimmed));
        }

        return hosts;
    }

    /// <summary>
    /// The leading label of a dotted host name. An address has no short form.
    /// </summary>
    private static string ShortName(string host)
    {
        if (IPAddress.TryParse(host, out _))
        {
            return host;
        }

        var dot = host.IndexOf('.');
        // A leading dot (dot == 0) leaves the name unchanged rather than producing an empty short
        // name.
        return dot > 0 ? host[..dot] : host;
    }

    /// <summary>
    /// Whether both are set and differ, ignoring case and surrounding
    /// whitespace.
    /// </summary>
    private static bool Differs(string? a, string? b) =>
        !IsBlank(a) && !IsBlank(b) && !string.Equals(a!.Trim(), b!.Trim(), StringComparison.OrdinalIgnoreCase);

    private static bool IsBlank(string? value) => string.IsNullOrWhiteSpace(value);

    /// <summary>
    /// Line breaks and tabs count as separators as well as commas and semicolons, so pasted
    /// one-per-line lists split too.
    /// </summary>
    private static readonly char[] HostSeparators = [',', ';', '\n', '\r', '\t'];
}

/// <summary>
/// The outcome of <see cref="PoamUpdateProjectCheck.Evaluate(PoamUpdateProject?, System.Collections.Generic.IReadOnlyList{PoamUpdateItem}, LoadedPoamInfo?, System.Collections.Generic.IReadOnlyCollection{string}?)"/>.
/// </summary>
public sealed record ProjectCheckResult(
    IReadOnlyList<ProjectCheckLine> Lines,
    ProjectCheckLevel Level,
    bool CanLink)
{
    /// <summary>
    /// Clean has no lines, level Ok and CanLink false. It is not produced by Evaluate, which warns
    /// whenever the POA&amp;M or the scans are absent.
    /// </summary>
    public static ProjectCheckResult Clean { get; } = new(Array.Empty<ProjectCheckLine>(), ProjectCheckLevel.Ok, false);
}
