using System.Collections.Generic;
using System.Linq;
using System.Net;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services;

/// <summary>
/// Names what is wrong with an ACAS host before it is allowed into a baseline,
/// so the operator can confirm the concerns first.
/// </summary>
public static class AcasAddScreening
{
    // No endpoint answers from this many MACs — it is a scanner, not an asset.
    private const int MaxPlausibleMacCount = 8;

    /// <summary>
    /// Every concern that would make this record misleading or useless, in the
    /// order an operator should read them: data that cannot match, then data
    /// that should not be trusted.
    /// </summary>
    public static IReadOnlyList<AddConcern> Screen(AcasScannedHost host)
    {
        ArgumentNullException.ThrowIfNull(host);
        // The list keeps the order of these checks, and the operator reads it that way, so a new
        // check goes where it belongs in that reading order, not at the end by habit.
        var concerns = new List<AddConcern>();

        if (IsQualified(host.Hostname))
        {
            concerns.Add(AddConcern.FqdnHostname);
        }

        if (IsUntrustworthy(host))
        {
            concerns.Add(AddConcern.UntrustworthyAddressing);
        }

        // Compared with false on purpose: a null flag means the scan did not say, and that alone
        // raises no concern.
        if (host.Credentialed == false || host.GoodStatus == false)
        {
            concerns.Add(AddConcern.PoorlyScanned);
        }

        return concerns;
    }

    // A dotted name that is not an IP address.
    private static bool IsQualified(string hostname)
    {
        // A null or blank hostname has no dot, so it never counts as qualified.
        var name = (hostname ?? "").Trim();
        return name.Contains('.') && !IPAddress.TryParse(name, out _);
    }

    private static bool IsUntrustworthy(AcasScannedHost host)
    {
        // An IP that does not parse is not judged here; only the MAC checks below apply to it.
        if (IPAddress.TryParse((host.Ip ?? "").Trim(), out var ip))
        {
            if (IPAddress.IsLoopback(ip) || Equals(ip, IPAddress.Any) || Equals(ip, IPAddress.IPv6Any))
            {
                return true;
            }

            var bytes = ip.GetAddressBytes();
            // Only IPv4 link-local is caught; an IPv6 address has 16 bytes and skips this test.
            if (bytes.Length == 4 && bytes[0] == 169 && bytes[1] == 254)
            {
                return true; // APIPA — the address the host invented for itself
            }
        }

        // A scan can list several MACs in one field; duplicates in any case count once, so
        // "aa-..." and "AA-..." together are one MAC.
        var macs = (host.Mac ?? "")
            .Split(['\n', '\r', ',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        return macs.Count > MaxPlausibleMacCount || macs.Any(IsPlaceholderMac);
    }

    // 00-00-00-00-00-00 and FF-FF-FF-FF-FF-FF — how a scanner labels an address
    // it could not actually read off the host.
    private static bool IsPlaceholderMac(string mac)
    {
        // Separators are dropped, so "00:00:00:00:00:00" and "000000000000" both give twelve
        // zeros; any other length is never treated as a placeholder.
        var hex = new string(mac.Where(Uri.IsHexDigit).ToArray());
        return hex.Length == 12 && (hex.All(c => c == '0') || hex.All(c => c is 'F' or 'f'));
    }

    /// <summary>The sentence shown against an <see cref="AddConcern"/>.</summary>
    public static string Describe(AddConcern concern) => concern switch
    {
        AddConcern.FqdnHostname => "Hostname is fully qualified — it will not match a baseline keyed on short names",
        AddConcern.UntrustworthyAddressing => "Address or MAC looks like the scanner's view, not the asset's",
        AddConcern.PoorlyScanned => "Scanned without credentials, or the scan did not complete",
        _ => concern.ToString(),
    };
}
