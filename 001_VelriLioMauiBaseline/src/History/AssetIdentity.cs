using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace VelriLio.Maui.Baseline.History;

/// <summary>
/// One identifier a host carries, reduced to a form that compares across scans.
/// </summary>
/// <remarks>
/// <strong>Normalise on the way <em>in</em>, compare on the way <em>out</em>.</strong> Sources write the
/// same value with different separators and case, so <see cref="AssetIdentity.Normalize"/> reduces each
/// value to one canonical form. What reaches this struct is already canonical.
/// </remarks>
public readonly record struct AssetIdentifier(IdentifierKind Kind, string Value)
{
    /// <summary>
    /// Only these four kinds may mint or claim a key on their own; every other kind leaves a host
    /// provisional.
    /// </summary>
    public IdentifierStrength Strength => Kind switch
    {
        IdentifierKind.BiosUuid or IdentifierKind.MacAddress or IdentifierKind.CloudInstance or IdentifierKind.Fqdn => IdentifierStrength.Strong,
        _ => IdentifierStrength.Weak,
    };

    /// <summary>
    /// Kind plus value — the single string an index is keyed by. A prefix on the value is not enough:
    /// strong and weak kinds draw from the same value space, and one host's <em>MAC</em> must never
    /// claim another host's <em>IP</em>.
    /// </summary>
    public string Token => $"{Kind}|{Value}";

    public override string ToString() => Token;
}

/// <summary>
/// Mints and normalises identifiers, and assigns each asset a stable key.
/// </summary>
public static class AssetIdentity
{
    /// <summary>GUIDs real firmware reports that identify <em>nothing</em> — claiming one would glue
    /// unrelated hosts together.</summary>
    private static readonly HashSet<string> BogusBiosUuids = new(StringComparer.OrdinalIgnoreCase)
    {
        "00000000-0000-0000-0000-000000000000",
        "ffffffff-ffff-ffff-ffff-ffffffffffff",
        "03000200-0400-0500-0006-000700080009",
        "00020003-0004-0005-0006-000700080009",
        "4c4c4544-0000-1010-8000-00c04f000000",
    };

    /// <summary>Hostname / FQDN sentinels that identify <em>nobody</em>.</summary>
    private static readonly HashSet<string> BogusNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "localhost",
        "localhost.localdomain",
        "unknown",
        "(none)",
        "-",
    };

    /// <summary>More MACs than this on one host are treated as noise, not inventory.</summary>
    private const int MaxTrustedMacCount = 8;

    /// <summary>
    /// Validates and normalises one raw identifier, or returns <see langword="null"/> if it is absent
    /// or a known-bogus value.
    /// </summary>
    public static string? Normalize(IdentifierKind kind, string? raw)
    {
        // Null, empty and whitespace-only input all return null before any kind-specific parsing.
        string value = (raw ?? string.Empty).Trim();
        if (value.Length == 0)
        {
            return null;
        }

        return kind switch
        {
            IdentifierKind.BiosUuid => NormalizeBiosUuid(value),
            IdentifierKind.MacAddress => NormalizeMac(value),
            IdentifierKind.Fqdn => NormalizeDnsName(value, requireDot: true),
            IdentifierKind.NetbiosName or IdentifierKind.Hostname => NormalizeDnsName(value, requireDot: false),
            IdentifierKind.IpAddress => NormalizeIp(value),

            // Instance identifiers are compared verbatim, case aside.
            IdentifierKind.CloudInstance => value.ToLowerInvariant(),

            _ => null,
        };
    }

    /// <summary>→ 8-4-4-4-12 lower-case, or <see langword="null"/> for a vendor sentinel.</summary>
    private static string? NormalizeBiosUuid(string value)
    {
        // Braces and spaces are stripped so a braced GUID normalises the same as a bare one.
        if (!Guid.TryParse(value.Trim('{', '}', ' ').ToLowerInvariant(), out Guid guid))
        {
            return null;
        }

        // Format D gives lower-case 8-4-4-4-12, so comparison against the sentinel set sees one
        // form regardless of input casing.
        string canonical = guid.ToString("D", CultureInfo.InvariantCulture);
        return BogusBiosUuids.Contains(canonical) ? null : canonical;
    }

    /// <summary>One canonical MAC regardless of separator or case — see the <see cref="AssetIdentifier"/> note.</summary>
    private static string? NormalizeMac(string value)
    {
        // Keeping only hex digits makes aa:bb:cc:dd:ee:ff, AA-BB-CC-DD-EE-FF and aabb.ccdd.eeff
        // all normalise to aabbccddeeff.
        string hex = new(value.Where(Uri.IsHexDigit).ToArray());
        hex = hex.ToLowerInvariant();

        // Anything other than exactly six octets, such as a 64-bit EUI, is rejected.
        if (hex.Length != 12)
        {
            return null;
        }

        // A MAC whose octets are all the same (all zero, all ff) is a placeholder, not an adapter.
        if (IsRepeatedOctets(hex))
        {
            return null;
        }

        // The group bit of the first octet marks a multicast address, which no single adapter owns.
        if (byte.TryParse(hex.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte first)
            && (first & 0x01) != 0)
        {
            return null;
        }

        return hex;
    }

    private static bool IsRepeatedOctets(string hex)
    {
        string first = hex.Substring(0, 2);
        // The loop steps two hex digits, one octet, at a time, comparing each octet with the
        // first.
        for (int i = 2; i < hex.Length; i += 2)
        {
            if (!hex.AsSpan(i, 2).SequenceEqual(first.AsSpan()))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Lower-cases and trims a trailing dot; rejects placeholder hostnames.
    /// FQDN normalisation yields only <c>host.domain</c> — bare hosts keep <see cref="IdentifierKind.Hostname"/>.
    /// </summary>
    private static string? NormalizeDnsName(string value, bool requireDot)
    {
        // Trailing dot is trimmed so host.example.com. and host.example.com match.
        string name = value.Trim().TrimEnd('.').ToLowerInvariant();
        if (name.Length == 0 || BogusNames.Contains(name))
        {
            return null;
        }

        // An IP is never a name — caught here so a caller cannot smuggle one past as a hostname.
        if (IPAddress.TryParse(name, out _))
        {
            return null;
        }

        // A dotless name under Fqdn is rejected rather than downgraded; the caller must tag it as
        // Hostname.
        if (requireDot && !name.Contains('.'))
        {
            return null;
        }

        return name;
    }

    /// <summary>Parses and re-serialises through <see cref="IPAddress"/> — <c>::1</c> and <c>0:0:0:0:0:0:0:1</c> are one host.</summary>
    private static string? NormalizeIp(string value)
    {
        if (!IPAddress.TryParse(value.Trim(), out IPAddress? ip))
        {
            return null;
        }

        // Loopback and unspecified addresses are shared by every host, so they identify none.
        if (IPAddress.IsLoopback(ip))
        {
            return null;
        }

        if (ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any))
        {
            return null;
        }

        // Re-serialising gives one text per address, so differently written IPv6 forms compare
        // equal.
        return ip.ToString().ToLowerInvariant();
    }

    /// <summary>
    /// Extracts every recognised identifier from the flat host metadata the scan carries, plus the
    /// report's own host name.
    /// </summary>
    /// <remarks>
    /// Takes the dictionary rather than the whole record so it is exercisable on its own.
    /// <c>host-fqdns</c> is not a plain string, so it is read as JSON.
    /// </remarks>
    public static IReadOnlyList<AssetIdentifier> FromScanTags(
        IReadOnlyDictionary<string, string> tags,
        string? reportHostName = null)
    {
        _ = tags ?? throw new System.ArgumentNullException(nameof(tags));

        List<AssetIdentifier> found = new();
        void add(IdentifierKind kind, string? raw)
        {
            string? normalised = Normalize(kind, raw);

            if (normalised is null)
            {
                return;
            }

            AssetIdentifier identifier = new(kind, normalised);
            // Duplicates are dropped so a value reported under several tags yields one identifier.
            if (!found.Contains(identifier))
            {
                found.Add(identifier);
            }
        }

        string? get(string name) => tags.TryGetValue(name, out string? v) ? v : null;
        add(IdentifierKind.BiosUuid, get("bios-uuid"));

        // Each MAC tag is capped separately, so up to eight from each list may be kept.
        foreach (string mac in TrustworthyMacs(get("mac-address")))
        {
            add(IdentifierKind.MacAddress, mac);
        }

        foreach (string mac in TrustworthyMacs(get("aws-instance-mac")))
        {
            add(IdentifierKind.MacAddress, mac);
        }

        add(IdentifierKind.CloudInstance, get("aws-instance-id"));

        foreach (string fqdn in ParseFqdnsJson(get("host-fqdns")))
        {
            add(IdentifierKind.Fqdn, fqdn);
        }

        add(IdentifierKind.Fqdn, get("host-fqdn"));
        add(IdentifierKind.Fqdn, get("aws-instance-hostname"));
        add(IdentifierKind.NetbiosName, get("netbios-name"));
        add(IdentifierKind.Hostname, get("hostname"));
        add(IdentifierKind.IpAddress, get("host-ip"));
        if (!string.IsNullOrWhiteSpace(reportHostName))
        {
            // The report host name is classified by shape: an IP goes to IpAddress, a dotted name
            // to Fqdn, anything else to Hostname.
            if (System.Net.IPAddress.TryParse(reportHostName.Trim(), out _))
            {
                add(IdentifierKind.IpAddress, reportHostName);
            }
            else if (reportHostName.Contains('.'))
            {
                add(IdentifierKind.Fqdn, reportHostName);
            }
            else
            {
                add(IdentifierKind.Hostname, reportHostName);
            }
        }

        // Sorting by kind, then ordinal value, makes the list order independent of tag order.
        return found.OrderBy(i => i.Kind).ThenBy(i => i.Value, System.StringComparer.Ordinal).ToList();
    }

    /// <summary><c>host-fqdns</c> is JSON — <c>["a","b"]</c> or <c>[{"FQDN":…},…]</c> — never a delimited string.</summary>
    /// <remarks>A delimited string would glue BOTH hosts' names together: <c>dc.a.com,dc.b.com</c>
    /// normalises to a value that is never true of either host, and identity resolution fuses them — the false positive.</remarks>
    internal static IReadOnlyList<string> ParseFqdnsJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return System.Array.Empty<string>();
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            // A non-array root yields no names rather than an error.
            if (document.RootElement.ValueKind != JsonValueKind.Array)
            {
                return System.Array.Empty<string>();
            }

            List<string> values = new();
            foreach (JsonElement element in document.RootElement.EnumerateArray())
            {
                // Elements that are neither strings nor objects with an FQDN property are skipped
                // silently.
                if (element.ValueKind == JsonValueKind.String)
                {
                    string? s = element.GetString();
                    if (s is not null)
                    {
                        values.Add(s);
                    }
                }
                else if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("FQDN", out JsonElement f))
                {
                    string? s = f.GetString();
                    if (s is not null)
                    {
                        values.Add(s);
                    }
                }
            }

            return values;
        }
        catch (JsonException)
        {
            // Not a document we trust — drop the field rather than guess.
            return System.Array.Empty<string>();
        }
    }

    /// <summary>The distinct normalised MACs of a delimited list — or none, when there are too many for
    /// one host to be trusted.</summary>
    private static IEnumerable<string> TrustworthyMacs(string? raw)
    {
        // Distinct runs after normalising, so one MAC written two ways counts once toward the cap.
        List<string> macs = SplitList(raw)
            .Select(m => Normalize(IdentifierKind.MacAddress, m))
            .Where(m => m is not null)
            .Select(m => m!)
            .Distinct(System.StringComparer.Ordinal)
            .ToList();

        // Above eight distinct MACs the whole list is dropped, not truncated, since no subset can
        // be chosen reliably.
        return macs.Count <= MaxTrustedMacCount ? macs : System.Array.Empty<string>();
    }

    /// <summary>Splits a newline-, comma- or semicolon-delimited list into trimmed entries.</summary>
    private static IEnumerable<string> SplitList(string? raw) =>
        string.IsNullOrWhiteSpace(raw)
            ? System.Array.Empty<string>()
            : raw.Split(new[] { '\n', '\r', ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);

    /// <summary>A stable asset key: <c>h:</c> followed by a short hash of the identifier's token.</summary>
    public static string MintKey(AssetIdentifier identifier) =>
        "h:" + ShortHash(identifier.Token);

    internal static string ShortHash(string input)
    {
        // The token includes the kind, so the same value under two kinds mints two different keys.
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(input));
        // Sixteen hex digits keep the first 64 bits of the SHA-256 hash, giving keys like h:
        // followed by 16 lower-case hex characters.
        return Convert.ToHexString(hash)[..16].ToLowerInvariant();
    }
}
