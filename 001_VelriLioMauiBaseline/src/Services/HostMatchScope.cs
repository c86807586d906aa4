using System.Collections.Generic;
using System.Linq;

namespace VelriLio.Maui.Baseline.Services;

/// <summary>
/// What counts as the same host, as the operator last chose. Static so every
/// caller that matches hosts reads the same switches.
/// </summary>
public static class HostMatchRules
{
    /// <summary>
    /// These switches are process-wide and unsynchronized; a change applies to every later match.
    /// </summary>
    public static bool MatchOnMac { get; set; } = true;

    public static bool MatchOnIp { get; set; } = true;

    public static bool MatchOnHostname { get; set; } = true;

    /// <summary>
    /// A host can be found by MAC, IP or name and still be the wrong asset. Off
    /// by default: a hostname typed into the baseline rarely reads the same way the
    /// scanner writes it, and a confirmation that rejects most of what it
    /// confirms is one operators learn to switch off for good.
    /// </summary>
    public static bool RequireOsMatch { get; set; } = false;

    public static void ResetToDefaults()
    {
        MatchOnMac = true;
        MatchOnIp = true;
        MatchOnHostname = true;
        RequireOsMatch = false;
    }

    /// <summary>
    /// Settings' "Match on" switches, in the order they should read: the
    /// identifiers first. Declaration order is the order of the page.
    /// </summary>
    public static IReadOnlyList<HostMatchSwitch> All { get; } =
    [
        new HostMatchSwitch(
            nameof(MatchOnMac), "Match on MAC address",
            "The only identifier that survives a host changing address. Turning this off is a bigger change than it looks.",
            () => MatchOnMac, value => MatchOnMac = value),

        new HostMatchSwitch(
            nameof(MatchOnIp), "Match on IP address",
            "Reliable on static assignments; wrong as soon as DHCP reissues the address.",
            () => MatchOnIp, value => MatchOnIp = value),

        new HostMatchSwitch(
            nameof(MatchOnHostname), "Match on hostname",
            "Weakest of the three — scans fall back to the IP when nothing resolves, and two hosts in different domains can share a short name. Tried last.",
            () => MatchOnHostname, value => MatchOnHostname = value),

        new HostMatchSwitch(
            nameof(RequireOsMatch), "Also require the OS to agree",
            "A confirmation, not a way to match: a host found by MAC, IP or hostname is rejected if its OS disagrees. Off by default, because a hand-typed baseline OS rarely reads the same as the scan's.",
            () => RequireOsMatch, value => RequireOsMatch = value),
    ];

    /// <summary>
    /// Do the operating systems agree?
    ///
    /// <para>Contained rather than equal, case-insensitive and alphanumerics-only:
    /// a hand-typed "Windows 2016" ought to match a scan that reports
    /// "Windows 2016 Build 1607", and "Windows-2016" ought to match
    /// "Microsoft Windows 2016".</para>
    ///
    /// <para>Says yes to anything it cannot judge — a record with no OS typed in
    /// is not evidence the OS is wrong.</para>
    /// </summary>
    public static bool OsAgrees(string? left, string? right)
    {
        // After normalization "Windows-2016" and "Microsoft Windows 2016" give "windows2016" and
        // "microsoftwindows2016", and the first is contained in the second.
        var l = Normalize(left);
        var r = Normalize(right);

        // An OS made only of punctuation normalizes to empty and is treated as agreeing too.
        if (l.Length == 0 || r.Length == 0)
        {
            return true;
        }

        // Containment runs both ways, so the shorter string may sit on either side; note "win"
        // would agree with any Windows string.
        return l.Contains(r, StringComparison.Ordinal)
               || r.Contains(l, StringComparison.Ordinal);
    }

    private static string Normalize(string? os) =>
        new string((os ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
}

/// <summary>
/// One of Settings' "Match on" tick boxes; rows are built from
/// <see cref="HostMatchRules.All"/>.
/// </summary>
public sealed record HostMatchSwitch(
    string Key,
    string DisplayName,
    string Hint,
    System.Func<bool> Get,
    System.Action<bool> Set);
