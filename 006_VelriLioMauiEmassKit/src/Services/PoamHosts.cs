using VelriLio.Maui.EmassKit.Abstractions;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// The eMASS device list vs the hosts a package's checklist rules cover, split into the open hosts, the
/// open hosts the list misses, the listed hosts no rule leaves open, and the listed hosts no rule names.
/// </summary>
public static class PoamHosts
{
    /// <summary>Split a delimited Devices Affected list, an eMASS device list being comma separated.</summary>
    public static List<string> Split(string? devicesAffected) =>
        string.IsNullOrWhiteSpace(devicesAffected)
            ? new List<string>()
            : devicesAffected
                .Split([',', ';', ' ', '|', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries)
                .Select(h => h.Trim())
                .Where(h => h.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

    /// <summary>A checklist's hosts, de-duplicated.</summary>
    public static List<string> Distinct(IEnumerable<ChecklistRuleRow> rows) =>
        rows.Select(r => (r.Hostname ?? string.Empty).Trim())
            .Where(h => h.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Whether two host names are the same, ignoring a STIG <c>(Role)</c> suffix and allowing a fully
    /// qualified name to stand for the same device named without its domain, or the reverse.
    /// </summary>
    public static bool Same(string left, string right)
    {
        left = Bare(left);
        right = Bare(right);

        if (left.Equals(right, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Only a dotted name against an undotted one can match here, and only on a whole first
        // label. "srv1" matches "srv1.corp.local" but not "srv10.corp.local", and two different
        // fully qualified names never match.
        return left.Contains('.') != right.Contains('.')
            && (left.StartsWith(right + ".", StringComparison.OrdinalIgnoreCase)
                || right.StartsWith(left + ".", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Drop a STIG <c>(Role)</c> suffix.</summary>
    public static string Bare(string hostname)
    {
        var paren = hostname.IndexOf('(');

        // A "(" at index 0 is not cut, so a name that is all suffix is kept as it is. "srv1 (DC)"
        // gives "srv1".
        return (paren > 0 ? hostname[..paren] : hostname).Trim();
    }

    /// <summary>Split a device list against the checklist hosts the package's rules cover, per host.</summary>
    public static (List<string> AllOpen, List<string> OpenMissing, List<string> ExtraListed, List<string> Absent)
        Compare(string? devicesAffected, IReadOnlyList<ChecklistRuleRow> matched)
    {
        // Status must equal "Open" exactly, case included. Any other value counts as not open.
        var open = Distinct(matched.Where(r => r.Status == "Open"));
        // A host with any open rule counts only as open, even when its other rules pass, so it
        // never also lands in ExtraListed.
        var notOpen = Distinct(matched.Where(r => r.Status != "Open"))
            .Where(h => !open.Any(o => Same(o, h)))
            .ToList();
        var listed = Split(devicesAffected);

        var openMissing = open.Where(h => !listed.Any(p => Same(p, h))).ToList();
        var extra = listed.Where(p => notOpen.Any(h => Same(p, h))).ToList();
        // Listed hosts that no matched row names at all, whether open or not.
        var absent = listed.Where(p => !open.Any(h => Same(p, h)) && !notOpen.Any(h => Same(p, h))).ToList();
        return (open, openMissing, extra, absent);
    }
}
