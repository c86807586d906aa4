using System.Text;
using System.Text.RegularExpressions;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Ai;

/// <summary>
/// Pure template renderer for the AI PoaM reword prompt (spec §7).
///
/// <para>
/// Substitutes <c>{TokenName}</c> tokens in a user-editable template with the
/// corresponding fields of a <see cref="PoamUpdateItem"/>, and only emits the
/// context blocks named in the enabled-context set. No I/O, no network, no
/// device access -- fully unit-testable. Token names are matched
/// case-insensitively against the token map.
/// </para>
/// </summary>
public static partial class PoamPromptRenderer
{
    /// <summary>Matches a <c>{TokenName}</c> placeholder in a template.</summary>
    [GeneratedRegex(@"\{([A-Za-z]+)\}")]
    private static partial Regex TokenPattern();

    /// <summary>
    /// Token name -> project-onto-<see cref="PoamUpdateItem"/> accessor.
    /// Token names are compared case-insensitively (ordinal).
    /// </summary>
    private static readonly Dictionary<string, Func<PoamUpdateItem, string?>> TokenMap =
        new Dictionary<string, Func<PoamUpdateItem, string?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["SecurityChecks"] = item => item.SecurityChecks,
            ["Description"] = item => item.ControlVulnerabilityDescription,
            ["Controls"] = item => item.ControlsAps,
            ["Status"] = item => item.PoamStatus,
            ["ScheduledCompletion"] = item => item.ScheduledCompletionDate,
            ["Source"] = item => item.IdentificationSource,
            ["SourceDetails"] = item => item.IdentificationSourceDetails,
            ["OfficeOrg"] = item => item.OfficeOrg,
            ["ResourcesRequired"] = item => item.ResourcesRequired,
            ["Comments"] = item => item.Comments,
            ["RawSeverity"] = item => item.RawSeverity,
            ["Severity"] = item => item.Severity,
            ["Devices"] = item => item.DevicesAffected,
            ["DeviceCount"] = item => HostCount(item.DevicesAffected).ToString(),
            ["Mitigations"] = item => item.Mitigations,
            ["PredisposingConditions"] = item => item.PredisposingConditions,
            ["RelevanceOfThreat"] = item => item.RelevanceOfThreat,
            ["ThreatDescription"] = item => item.ThreatDescription,
            ["Likelihood"] = item => item.Likelihood,
            ["Impact"] = item => item.Impact,
            ["ImpactDescription"] = item => item.ImpactDescription,
            ["ResidualRiskLevel"] = item => item.ResidualRiskLevel,
            ["Recommendations"] = item => item.Recommendations,
            ["Milestones"] = item => DescribeMilestones(item),
        };

    /// <summary>The recognised token names, sorted for stable UI ordering.</summary>
    public static IReadOnlyList<string> TokenNames { get; } =
        [.. TokenMap.Keys.OrderBy(k => k, StringComparer.Ordinal)];

    /// <summary>
    /// Renders <paramref name="template"/> against <paramref name="item"/>.
    /// Each recognised <c>{Token}</c> is replaced with its mapped field value
    /// (empty string for a null field). Unrecognised tokens are left
    /// verbatim so the user sees what to fix.
    /// </summary>
    public static string Render(string template, PoamUpdateItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // Checked after the item null guard, so a null item throws even for an empty template.
        if (string.IsNullOrEmpty(template))
        {
            return string.Empty;
        }

        return TokenPattern().Replace(template, match =>
        {
            string tokenName = match.Groups[1].Value;
            if (TokenMap.TryGetValue(tokenName, out var accessor))
            {
                // A null field renders as nothing, leaving the surrounding template text in place;
                // DeviceCount never yields null and gives "0" when no devices are listed.
                return accessor(item) ?? string.Empty;
            }

            // An unknown token is returned unchanged, and a brace pair holding digits, spaces or
            // punctuation never matches the pattern, so both survive into the prompt as typed.
            return match.Value;
        });
    }

    /// <summary>
    /// Renders the labeled context blocks named in <paramref name="tokenNames"/>
    /// (the user's enabled-context picker), separated by blank lines. A block
    /// whose source field is null/blank is skipped entirely. A name not in the
    /// token map is skipped.
    /// </summary>
    public static string BuildContextBlock(IEnumerable<string> tokenNames, PoamUpdateItem item)
    {
        ArgumentNullException.ThrowIfNull(tokenNames);
        ArgumentNullException.ThrowIfNull(item);

        StringBuilder sb = new StringBuilder();
        foreach (string name in tokenNames)
        {
            if (!TokenMap.TryGetValue(name, out var accessor))
            {
                continue;
            }

            // Whitespace-only values are treated like null and the whole block, label included, is
            // omitted.
            string? value = accessor(item);
            if (string.IsNullOrWhiteSpace(value))
            {
                continue;
            }

            // The label is the caller's spelling of the name, not the map key's casing, because
            // lookup ignores case; duplicate names in the picker emit the block twice.
            sb.AppendLine($"{name}:");
            // Only the outer whitespace is trimmed; inner line breaks of multi-line fields are
            // kept.
            sb.AppendLine(value.Trim());
            sb.AppendLine();
        }
        // Drops the blank line left after the last block, so an empty or all-skipped selection
        // yields an empty string.
        return sb.ToString().TrimEnd();
    }

    private static int HostCount(string? devicesAffected)
    {
        if (string.IsNullOrWhiteSpace(devicesAffected))
        {
            return 0;
        }
        // Runs of separators produce empty or whitespace-only pieces, which are not counted; "a,
        // b;;c\r\n" counts 3.
        return devicesAffected
            .Split(new[] { ',', ';', '|', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(h => h.Trim())
            .Count(h => h.Length > 0);
    }

    private static string DescribeMilestones(PoamUpdateItem item)
    {
        if (item.Milestones.Count == 0)
        {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder();
        foreach (PoamUpdateMilestone milestone in item.Milestones)
        {
            List<string> parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(milestone.Description))
            {
                parts.Add(milestone.Description.Trim());
            }

            if (!string.IsNullOrWhiteSpace(milestone.Status))
            {
                // Pieces join with single spaces, e.g. "Patch servers [Ongoing] due 2025-01-31";
                // status and date are used untrimmed, only the description is trimmed.
                parts.Add("[" + milestone.Status + "]");
            }

            if (!string.IsNullOrWhiteSpace(milestone.ScheduledDate))
            {
                parts.Add("due " + milestone.ScheduledDate);
            }

            // A milestone with no description, status or date adds no line at all, so the result
            // can be empty even when the list is not.
            if (parts.Count > 0)
            {
                sb.AppendLine("- " + string.Join(" ", parts));
            }
        }
        return sb.ToString().TrimEnd();
    }
}
