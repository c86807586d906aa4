namespace NorleRia.Helpers;

/// <summary>
/// The default CCI citations new POA&amp;M plugin groups receive: two standard
/// values by patch publication date, user-editable.
/// </summary>
public static class DefaultCcis
{
    public const string StandardNoPatchDate = "CCI-000366";
    public const string StandardPatchDate = "CCI-001227, CCI-002605";
    public const string StandardUnsupported = "CCI-003376";

    /// <summary>
    /// These are process-wide settings, so an edit changes the default for every later call.
    /// </summary>
    public static string NoPatchDate { get; set; } = StandardNoPatchDate;
    public static string PatchDate { get; set; } = StandardPatchDate;
    public static string Unsupported { get; set; } = StandardUnsupported;

    /// <summary>CCI-000366 or the CCI-001227/2605 pair, chosen by patch publication date.</summary>
    public static string For(string? patchPublicationDate) =>
        string.IsNullOrWhiteSpace(patchPublicationDate) ? NoPatchDate : PatchDate;

    /// <summary>The APs of the default CCI for a plugin, joined for a POA&amp;M line.</summary>
    public static string ApsFor(string? patchPublicationDate) =>
        CciData.ApText(CciData.SplitCcis(For(patchPublicationDate)));

    /// <summary>The unique APs across a POA&amp;M line's CCIs, in order.</summary>
    public static IReadOnlyList<string> ApsOf(string? ccis)
    {
        var aps = new List<string>();
        foreach (var cci in CciData.SplitCcis(ccis))
        {
            foreach (var ap in CciData.ApsFor(cci))
            {
                if (!aps.Contains(ap, StringComparer.OrdinalIgnoreCase))
                {
                    aps.Add(ap);
                }
            }
        }

        return aps;
    }

    /// <summary>Normalizes a user-entered value to the canonical form — bare or lowercase numbers heal to CCI-NNNNNN; null when unusable.</summary>
    public static string? Normalize(string? value)
    {
        // The prefix is stripped in any case, and spaces after it are tolerated.
        var text = (value ?? "").Trim();
        if (text.StartsWith("CCI-", StringComparison.OrdinalIgnoreCase))
        {
            text = text[4..].Trim();
        }

        // For example, "366" and "cci-366" both become "CCI-000366", while seven digits or any
        // letter yields null.
        if (text.Length is 0 or > 6 || !text.All(char.IsDigit))
        {
            return null;
        }

        return $"CCI-{text.PadLeft(6, '0')}";
    }

    /// <summary>Normalizes a comma-separated list; null when any entry is unusable or none remain.</summary>
    public static string? NormalizeList(string? value)
    {
        // Spaces also separate entries, so "CCI- 366" splits in two and the bare prefix then fails
        // the whole list.
        var parts = (value ?? "").Split([',', ';', ' ', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var normalized = new List<string>();
        foreach (var part in parts)
        {
            var item = Normalize(part);
            if (item is null)
            {
                // One unusable entry rejects the entire list instead of being skipped.
                return null;
            }

            // Duplicates are caught after normalization, so "366" and "CCI-000366" collapse into
            // one.
            if (!normalized.Contains(item))
            {
                normalized.Add(item);
            }
        }

        return normalized.Count > 0 ? string.Join(", ", normalized) : null;
    }
}
