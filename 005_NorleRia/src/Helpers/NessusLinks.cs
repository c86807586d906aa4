using System.Text.RegularExpressions;

namespace NorleRia.Helpers;

/// <summary>The clickable id links a findings field's value carries: plugin ids, CVEs, CWEs, See Also addresses and eMASS POA&amp;M ids.</summary>
public static partial class NessusLinks
{
    /// <summary>The value's links, in the order they appear; none for a column that carries no ids. An eMASS link needs the eMASS base URL.</summary>
    public static IReadOnlyList<FieldLink> BuildLinks(string columnName, string? value, string? emassBaseUrl)
    {
        if (string.IsNullOrWhiteSpace(value)) return [];
        return columnName switch
        {
            VulnColumns.PluginId => Ids(value, Number(), id => $"https://www.tenable.com/plugins/nessus/{id}"),
            VulnColumns.Cve => Ids(value, CveId(), id => $"https://nvd.nist.gov/vuln/detail/{id.ToUpperInvariant()}"),
            VulnColumns.Cwe => Ids(value, Number(), id => $"https://cwe.mitre.org/data/definitions/{id}.html"),
            VulnColumns.SeeAlso => Ids(value, Address(), id => id),
            VulnColumns.EmassPoamLink when !string.IsNullOrWhiteSpace(emassBaseUrl)
                => Ids(value, Number(), id => emassBaseUrl.TrimEnd('/') + "/App/CA/ManageWeakness/" + id),
            _ => [],
        };
    }

    private static List<FieldLink> Ids(string value, Regex pattern, Func<string, string> url) =>
        pattern.Matches(value).Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(id => new FieldLink(id, url(id))).ToList();

    [GeneratedRegex(@"\d+")] private static partial Regex Number();
    [GeneratedRegex(@"CVE-\d{4}-\d+", RegexOptions.IgnoreCase)] private static partial Regex CveId();
    [GeneratedRegex(@"https?://\S+")] private static partial Regex Address();
}
