using System.Collections;
using System.Linq;
using System.Text.Json.Serialization;

namespace VelriLio.Maui.Baseline.Models;

public sealed class HostInfo
{
    public string Ip { get; set; } = "";
    public string Mac { get; set; } = "";
    public string Fqdn { get; set; } = "";
    public string TargetComment { get; set; } = "";
    public string AssetType { get; set; } = "Computing";
    public string Os { get; set; } = "";
    public string Manufacturer { get; set; } = "";
    public string Model { get; set; } = "";
    public string Firmware { get; set; } = "";
    public string Location { get; set; } = "";
    public string IaEnabled { get; set; } = "";
    public string Nsa { get; set; } = "";
    public string Virtual { get; set; } = "";
}

public sealed class StigEntry
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string Version { get; set; } = "";
    public string Release { get; set; } = "";

    // Site/Instance are blank for OS batteries; WebOrDb is true for web/DB battery items.
    public bool   WebOrDb { get; set; }
    public string Site { get; set; } = "";
    public string Instance { get; set; } = "";

    /// <summary>
    /// Null when Version is not a plain invariant-culture number, e.g. "2" gives 2 and "V2R1" gives
    /// null.
    /// </summary>
    [JsonIgnore] public decimal? VersionNumber => ParseNumber(Version);
    [JsonIgnore] public decimal? ReleaseNumber => ParseNumber(Release);

    /// <summary>
    /// Invariant culture keeps "1.5" at 1.5 under any UI locale, where a comma-decimal culture
    /// would misread it.
    /// </summary>
    private static decimal? ParseNumber(string value) =>
        decimal.TryParse(value, System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : null;

    /// <summary>
    /// Ordinal and case-sensitive on all three parts, so one STIG id may appear once per distinct
    /// Site/Instance pair.
    /// </summary>
    public bool MatchesIdentity(string id, string site, string instance) =>
        Id == id && Site == site && Instance == instance;

    /// <summary>
    /// True when this battery is older than <paramref name="version"/>/<paramref name="release"/>.
    /// Compares numerically.
    /// </summary>
    public bool IsOlderThan(string version, string release)
    {
        // Host version 2, release 3 against library 2, release 5 is older; against library 3,
        // release 0 it is also older, because version decides before release.
        decimal? hostV = VersionNumber, hostR = ReleaseNumber;
        decimal? libV = ParseNumber(version), libR = ParseNumber(release);

        // An unparseable version on either side never counts as older, so nothing is offered for
        // entries that don't parse.
        if (hostV is null || libV is null) return false;
        if (hostV < libV) return true;       // strictly older version
        if (hostV > libV) return false;      // host already newer — never offer
        // Versions equal: a differing release is still a real update — check it.
        return hostR is not null && libR is not null && hostR < libR;
    }
}

/// <summary>
/// A STIG available to install.
/// </summary>
public sealed class StigLibraryEntry
{
    public string StigId { get; set; } = "";
    public string Title { get; set; } = "";
    public string Filename { get; set; } = "";
    public string Version { get; set; } = "";
    public string Release { get; set; } = "";
}

public sealed class SystemInfo
{
    public string SystemName { get; set; } = "";
    public string Acronym { get; set; } = "";
    public string Description { get; set; } = "";
    public string EmassId { get; set; } = "";
    public string DitprId { get; set; } = "";
    public string DitprDonId { get; set; } = "";
    public string VramId { get; set; } = "";
    public string Location { get; set; } = "";
}

public sealed class TestEventInfo
{
    public string Sampling { get; set; } = "";
}

public static class BaselineOperations
{
    /// <summary>
    /// The lookup trims and ignores case on the requested name, but the stored names are compared
    /// as they stand. A stored name with stray spaces never matches.
    /// </summary>
    public static BaselineHost? FindHost(this BaselineDocument document, string name)
        => document.Hosts.FirstOrDefault(h => string.Equals(h.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));

    public static BaselineHost GetOrAddHost(this BaselineDocument document, string name)
    {
        var host = document.FindHost(name);
        if (host is not null) return host;
        // The name is trimmed here so that later FindHost calls with the same name, in any case,
        // return this host.
        host = new BaselineHost { Name = name.Trim() };
        document.Hosts.Add(host);
        return host;
    }

    public static bool HasStig(this BaselineHost host, string stigId, string site, string instance)
        => host.Stigs.Any(s => s.MatchesIdentity(stigId, site, instance));

    /// <summary>
    /// True if this host already has <paramref name="stigId"/> at ANY site/instance,
    /// and one of those existing entries is older than <paramref name="version"/>/
    /// <paramref name="release"/>.
    /// </summary>
    public static bool HasOlderVersionOf(this BaselineHost host, string stigId, string version, string release)
        => host.Stigs.Where(s => s.Id == stigId).Any(s => s.IsOlderThan(version, release));

    /// <summary>
    /// This changes every entry with the id, including the web or database ones, so each
    /// site/instance ends up at the same version.
    /// </summary>
    public static void UpdateStig(this BaselineHost host, string stigId, string title, string version, string release)
    {
        // Update EVERY battery for this STIG id regardless of its Site/Instance.
        foreach (var stig in host.Stigs.Where(s => s.Id == stigId))
        {
            stig.Title = title;
            stig.Version = version;
            stig.Release = release;
        }
    }

    /// <summary>
    /// A host with no STIGs left is dropped from the document. True means the host itself went too.
    /// A stig not on the host still leads to the removal of an already empty host.
    /// </summary>
    public static bool RemoveStig(this BaselineDocument document, BaselineHost host, StigEntry stig)
    {
        host.Stigs.Remove(stig);
        if (host.Stigs.Count == 0)
        {
            document.Hosts.Remove(host);
            return true;
        }
        return false;
    }

    public static void RemoveHost(this BaselineDocument document, BaselineHost host)
        => document.Hosts.Remove(host);

    /// <summary>
    /// Copies every STIG from <paramref name="source"/> into the host named
    /// <paramref name="targetName"/>, skipping any battery already present (matched
    /// on ID + blank Site + blank Instance). Returns how many were added.
    /// </summary>
    public static int CloneHostStigs(this BaselineDocument document, BaselineHost source, string targetName, bool copyHostInfo)
    {
        var target = document.GetOrAddHost(targetName);
        var added = 0;

        foreach (var stig in source.Stigs)
        {
            // Only the blank-site copy of the target counts as a duplicate. Web or database
            // batteries on the source are flattened to OS batteries, so two source entries with
            // the same id add just one.
            if (target.HasStig(stig.Id, "", "")) continue;

            target.Stigs.Add(new StigEntry
            {
                Id = stig.Id,
                Title = stig.Title,
                Version = stig.Version,
                Release = stig.Release,
                WebOrDb = false,
                Site = "",
                Instance = "",
            });
            added++;
        }

        // Ip, Mac, Fqdn, Location, TargetComment and AssetType are left untouched, so the target
        // keeps its own network identity.
        if (copyHostInfo)
        {
            target.Info.Os = source.Info.Os;
            target.Info.Manufacturer = source.Info.Manufacturer;
            target.Info.Model = source.Info.Model;
            target.Info.Firmware = source.Info.Firmware;
            target.Info.IaEnabled = source.Info.IaEnabled;
            target.Info.Nsa = source.Info.Nsa;
            target.Info.Virtual = source.Info.Virtual;
        }

        return added;
    }

    /// <summary>
    /// A fresh instance is built on each call, so callers can add it to a host without sharing one
    /// object between hosts.
    /// </summary>
    public static StigEntry CreateAcasEntry() => new()
    {
        Id = "Assured Compliance Assessment Solution (ACAS)",
        Title = "Assured Compliance Assessment Solution (ACAS)",
        Version = "0",
        Release = "0",
        WebOrDb = false,
        Site = "",
        Instance = "",
    };

    /// <summary>
    /// Only a blank-site, blank-instance ACAS entry counts as present.
    /// </summary>
    public static bool HasAcas(this BaselineHost host)
        => host.HasStig(CreateAcasEntry().Id, "", "");

    /// <summary>
    /// Adds ACAS to every host in the document that doesn't already have it.
    /// Returns the hosts that were changed.
    /// </summary>
    public static IReadOnlyList<BaselineHost> AddAcasToHostsMissingIt(this BaselineDocument document)
    {
        var changed = new List<BaselineHost>();
        foreach (var host in document.Hosts)
        {
            if (host.HasAcas()) continue;
            host.Stigs.Add(CreateAcasEntry());
            changed.Add(host);
        }
        return changed;
    }

    /// <summary>A new battery from a library STIG.</summary>
    public static StigEntry BuildLibraryBattery(StigLibraryEntry lib, bool webOrDb, string site, string instance)
        => new()
        {
            Id = lib.StigId,
            Title = lib.Title,
            Version = lib.Version,
            Release = lib.Release,
            WebOrDb = webOrDb || !string.IsNullOrWhiteSpace(site) || !string.IsNullOrWhiteSpace(instance),
            Site = site,
            Instance = instance,
        };

    /// <summary>
    /// Copies an entry's STIG identity only (id/title/version/release/web/site/instance).
    /// </summary>
    public static StigEntry CloneEntry(StigEntry template)
        => new()
        {
            Id = template.Id,
            Title = template.Title,
            Version = template.Version,
            Release = template.Release,
            WebOrDb = template.WebOrDb,
            Site = template.Site,
            Instance = template.Instance,
        };

    /// <summary>
    /// Splits <paramref name="hosts"/> into those that already have this battery
    /// (id + site + instance) and those that don't.
    /// </summary>
    public static (IReadOnlyList<BaselineHost> ToAdd, IReadOnlyList<BaselineHost> AlreadyPresent) ClassifyForAdd(
        this IEnumerable<BaselineHost> hosts, string id, string site, string instance)
    {
        // Each host lands in exactly one list, and input order is kept within each.
        var toAdd = new List<BaselineHost>();
        var present = new List<BaselineHost>();
        foreach (var host in hosts)
            (host.HasStig(id, site, instance) ? present : toAdd).Add(host);
        return (toAdd, present);
    }

    /// <summary>Appends a battery cloned from <paramref name="template"/> to an existing host.</summary>
    public static void AddBattery(this BaselineHost host, StigEntry template)
        => host.Stigs.Add(CloneEntry(template));

    /// <summary>
    /// Adds a brand-new host, cloning the battery from each of
    /// <paramref name="batteryTemplates"/>.
    /// </summary>
    public static BaselineHost AddClonedHost(this BaselineDocument document, string name, HostInfo info, IEnumerable<StigEntry> batteryTemplates)
    {
        // The info object is stored as passed, not copied, so later edits by the caller show up on
        // this host.
        var host = new BaselineHost { Name = name.Trim(), Info = info };
        // A new host gets entries that are copies, never the template objects themselves.
        foreach (var template in batteryTemplates)
            host.Stigs.Add(CloneEntry(template));

        document.Hosts.Add(host);
        return host;
    }

    /// <summary>
    /// Replaces the whole document-wide software list with <paramref name="entries"/>
    /// — a copy, not a reference, so callers can freely edit afterward without
    /// mutating the input.
    /// </summary>
    public static void ReplaceSoftwareList(this BaselineDocument document, IEnumerable<SoftwareListEntry> entries)
    {
        // The list is cleared first, so passing the document's own list empties it before it is
        // enumerated.
        document.SoftwareList.Clear();
        // The clones are memberwise. All fields are strings, bools or nullable DateTimes, so the
        // copies don't share any editable state.
        document.SoftwareList.AddRange(entries.Select(e => e.Clone()));
    }

    public static void ReplacePortsList(this BaselineDocument document, IEnumerable<PortsListEntry> entries)
    {
        document.PortsList.Clear();
        document.PortsList.AddRange(entries.Select(e => e.Clone()));
    }

    /// <summary>
    /// The Id comparison is ordinal and case-sensitive, unlike host names.
    /// </summary>
    public static ExceptionEntry? FindException(this BaselineDocument document, string id)
        => document.Exceptions.FirstOrDefault(e => e.Id == id);

    public static ExceptionEntry GetOrAddException(this BaselineDocument document, string id)
    {
        var entry = document.FindException(id);
        if (entry is not null) return entry;
        // A new record starts as NotDefined, so setting only the comment still leaves a valid
        // type.
        entry = new ExceptionEntry { Id = id, Type = ExceptionTypes.NotDefined, Comment = "" };
        document.Exceptions.Add(entry);
        return entry;
    }

    public static void SetExceptionType(this BaselineDocument document, string id, string type)
        => document.GetOrAddException(id).Type = type;

    public static void SetExceptionComment(this BaselineDocument document, string id, string comment)
        => document.GetOrAddException(id).Comment = comment;

    public static bool RemoveException(this BaselineDocument document, string id)
    {
        var entry = document.FindException(id);
        if (entry is null) return false;
        document.Exceptions.Remove(entry);
        return true;
    }
}
