using System.Data;
using System.Globalization;

namespace NorleRia.Helpers;

/// <summary>Builds the tables and summaries of findings that are printed on slides.</summary>
public static class FindingSlides
{
    /// <summary>The number of findings in a combined row.</summary>
    public const string FindingCount = "Finding Count";

    /// <summary>The number of hosts in a combined row. Hosts are distinct by asset ID, else by IP, else by name.</summary>
    public const string HostCount = "Host Count";

    public static readonly IReadOnlyList<string> CountColumns = [FindingCount, HostCount];

    public static readonly IReadOnlySet<string> SeverityColumns = new HashSet<string>(StringComparer.Ordinal)
    {
        "Nessus Severity", "Calculated Severity", "STIG Severity", "POA&M Raw Severity",
    };

    static readonly Dictionary<string, string> Headings = new(StringComparer.Ordinal)
    {
        ["PluginIDNoURL"] = "Plugin ID",
        ["ExploitNoURL"] = "Exploit",
        ["PluginOutput"] = "Plugin Output",
    };

    static readonly HashSet<string> HostColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        "Hostname", "Host IP", "Host Description", "MAC Address", "DNS Name", "NetBIOS", "Asset ID",
    };

    /// <summary>The heading a column is printed under: its display name, or the column name itself.</summary>
    public static string Heading(string column)
        => Headings.TryGetValue(column, out var heading) ? heading : column;

    /// <summary>The matched findings reduced to their headline figures: counts, severity
    /// tiers, scope and key points.</summary>
    public static FindingSlideSummary Summarize(DataTable findings, FindingSlideDefinition definition)
    {
        var matched = Match(findings, definition);
        var column = SeverityColumnOf(findings, definition);
        var pluginColumn = findings.Columns.Contains("PluginIDNoURL") ? "PluginIDNoURL"
            : findings.Columns.Contains("Plugin Name") ? "Plugin Name" : null;

        // No severity column in the table means no tiers at all.
        var severities = column.Length == 0 ? [] : Tally(matched, column);

        var s = new FindingSlideSummary
        {
            Findings = matched.Count,
            Hosts = CountHosts(matched),
            Plugins = pluginColumn == null ? 0 : matched
                .Select(r => Text(r[pluginColumn])).Where(v => v.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase).Count(),
            SeverityColumn = column,
            Tiers = severities,
            Scope = Scope(findings, definition, column),
        };
        // Key points are added after the summary is built because they read its tiers and counts.
        s.Notes.AddRange(KeyPoints(matched, s, pluginColumn));
        return s;
    }

    /// <summary>The findings grouped by the level of the column they were scored with,
    /// highest level first. When the column's scale is known, each level from the top down
    /// to the lowest level found is listed, even when no finding is at that level.</summary>
    static List<SeverityTally> Tally(List<DataRow> matched, string column)
    {
        var byLevel = matched.Select(r => (Row: r, Value: Text(r[column])))
            .Select(x => (x.Row, x.Value, Level: SeverityLevel(x.Value)))
            .Where(x => x.Level != null).GroupBy(x => x.Level.Value).ToDictionary(g => g.Key, g => g.ToList());

        // DOD values can be spelled as words or as categories. If any value starts with "CAT", the
        // category labels are used for the padded levels.
        var scheme = column switch
        {
            "Nessus Severity" => NessusLabels,
            "Calculated Severity" => byLevel.Values.SelectMany(v => v).Any(x => x.Value.StartsWith(
                "CAT", StringComparison.OrdinalIgnoreCase)) ? DodCatLabels : DodWordLabels,
            _ => null,
        };
        // The lowest positive level found, but never below 1, marks where padding stops, so
        // Informational is never padded in. For example, Nessus findings at Medium only give 4, 3
        // and 2. Findings at Informational only give 4 down to 1, plus 0.
        var highest = byLevel.Count == 0 ? 1 : Math.Max(1, byLevel.Keys.Where(k => k > 0).DefaultIfEmpty(1).Min());

        var levels = new SortedSet<int>(byLevel.Keys);
        if (scheme != null)
            for (var l = scheme.Length - 1; l >= highest; l--) levels.Add(l);

        return levels.Reverse().Select(level =>
        {
            // A level with no rows can only come from the scheme padding above, so scheme is not
            // null when scheme[level] is reached.
            var g = byLevel.TryGetValue(level, out var rows) ? rows : new List<(DataRow Row, string Value, int? Level)>();
            // The label is the most common spelling found at that level, so the tally uses the
            // table's own wording.
            return new SeverityTally(
                g.Count > 0 ? g.GroupBy(x => x.Value, StringComparer.OrdinalIgnoreCase)
                                .OrderByDescending(x => x.Count()).First().Key
                    : scheme[level],
                level, g.Count, CountHosts(g.Select(x => x.Row)));
        }).ToList();
    }

    /// <summary>The scope of the findings, one line for each part. The first line gives the
    /// number of scans and their dates. The next line says whether informational findings
    /// are left out. The last line gives the filters that narrow the findings.</summary>
    static List<string> Scope(DataTable findings, FindingSlideDefinition definition, string severity)
    {
        var scope = new List<string>();
        // Deleted rows are skipped because reading their fields throws. The scope counts scans
        // across all live rows, not only the matched ones.
        var live = findings.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();

        if (findings.Columns.Contains("Filename/Path"))
        {
            var scans = live.Select(r => Text(r["Filename/Path"])).Where(f => f.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase).Count();
            var dates = findings.Columns.Contains("Scan Date")
                ? live.Select(r => r["Scan Date"]).OfType<DateTime>().Where(d => d > DateTime.MinValue).Select(d => d.Date).ToList()
                : [];
            if (scans > 0)
            {
                var count = $"{scans:N0} scan{(scans == 1 ? "" : "s")}";
                if (dates.Count == 0) scope.Add($"From {count}.");
                else if (dates.Min() == dates.Max()) scope.Add($"From {count} on {dates.Min():yyyy-MM-dd}.");
                else scope.Add($"From {count}, {dates.Min():yyyy-MM-dd} to {dates.Max():yyyy-MM-dd}.");
            }
        }

        // Rules on columns that the table lacks are ignored, in the same way as in Match.
        var rules = definition.Filters.Where(r => r.Column.Length > 0 && findings.Columns.Contains(r.Column)).ToList();
        var narrowed = new List<string>();
        var noInformational = false;
        foreach (var r in rules)
        {
            // A rule that only drops Informational is stated once in its own sentence instead of
            // being listed among the filters.
            if (SeverityColumns.Contains(r.Column) && LeavesOutOnlyInformational(r)) noInformational = true;
            else narrowed.Add(Describe(r));
        }

        if (noInformational) scope.Add("Informational findings are left out.");
        if (narrowed.Count > 0)
            scope.Add("Only findings where " + string.Join(definition.MatchAll ? " and " : " or ", narrowed) + ".");

        return scope;
    }

    /// <summary>Whether a rule leaves out only informational findings. Two kinds of rule do
    /// this: "at least low", and "is not" with only informational or "none" values.</summary>
    static bool LeavesOutOnlyInformational(FindingFilterRule rule)
    {
        var values = rule.Value.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return rule.Operator switch
        {
            FindingFilterOperator.IsNot =>
                values.Length > 0 && values.All(v => SeverityLevel(v) == 0 || v.Equals("None", StringComparison.OrdinalIgnoreCase)),
            FindingFilterOperator.AtLeast => SeverityLevel(rule.Value) == 1, // Low, CAT III
            _ => false,
        };
    }

    /// <summary>A filter rule as part of a sentence: the operator in words, the value quoted.</summary>
    public static string Describe(FindingFilterRule rule)
    {
        var word = FindingFilterRule.Operators.First(o => o.Operator == rule.Operator).Label;
        var values = string.Join(" or ", rule.Value.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        return rule.NeedsValue ? $"{Heading(rule.Column)} {word} {values}" : $"{Heading(rule.Column)} {word}";
    }

    static IEnumerable<string> KeyPoints(List<DataRow> matched, FindingSlideSummary s, string pluginColumn)
    {
        // This also guards matched[0] below, which would throw on an empty list.
        if (s.Findings == 0) yield break;

        var table = matched[0].Table;

        if (s.Tiers.Any(t => t.Level >= 3))
        {
            var serious = s.SeriousLabel(" or ");
            var seriousRows = matched.Where(r =>
            {
                // A null level fails the pattern, so rows whose severity is not a known word are
                // never counted as serious.
                var level = SeverityLevel(Text(r[s.SeverityColumn]));
                return level is >= 3;
            }).ToList();

            yield return seriousRows.Count == 0
                ? $"None of the findings are {serious}."
                : $"{seriousRows.Count:N0} of {s.Findings:N0} findings ({Percent(seriousRows.Count, s.Findings)}) are {serious}, on {HostPhrase(CountHosts(seriousRows))}.";
        }

        if (pluginColumn != null)
        {
            var widest = matched.Where(r => Text(r[pluginColumn]).Length > 0)
                .GroupBy(r => Text(r[pluginColumn]), StringComparer.OrdinalIgnoreCase)
                .Select(g => (g, hosts: CountHosts(g)))
                .OrderByDescending(x => x.hosts).ThenByDescending(x => x.g.Count()).FirstOrDefault();

            // An issue on only one host is not reported as widespread.
            if (widest.g != null && widest.hosts > 1)
            {
                var name = table.Columns.Contains("Plugin Name") ? Text(widest.g.First()["Plugin Name"]) : widest.g.Key;
                yield return $"Most widespread: {name}, on {HostPhrase(widest.hosts)}.";
            }
        }

        if (s.Hosts > 1)
        {
            // s.Hosts > 1 means at least two rows have a host key, so First cannot throw.
            var worst = matched.Where(r => HostKey(r).Length > 0)
                .GroupBy(HostKey, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(g => g.Count()).First();
            var row = worst.First();
            var name = new[] { "Hostname", "Host IP" }.Where(table.Columns.Contains)
                .Select(c => Text(row[c])).FirstOrDefault(v => v.Length > 0) ?? worst.Key;

            yield return $"Most findings on one host: {name}, with {worst.Count():N0}.";
        }

        if (table.Columns.Contains("CISA KEV"))
        {
            var exploited = matched.Count(r => Text(r["CISA KEV"]).Equals("Yes", StringComparison.OrdinalIgnoreCase));
            if (exploited > 0)
                yield return $"{exploited:N0} finding{(exploited == 1 ? " is" : "s are")} on CISA's Known Exploited Vulnerabilities list.";
        }
    }

    public static string Percent(int part, int whole)
    {
        if (whole <= 0 || part <= 0) return "0%";
        var p = 100.0 * part / whole;
        // Math.Round rounds halves to even. For example, 1 of 8 is 12.5 and prints "12%", while 1
        // of 300 prints "<1%".
        return p < 1 ? "<1%" : $"{Math.Round(p):0}%";
    }

    /// <summary>
    /// This accepts a number followed by nothing, "%", or an ordinal suffix. For example, "10.5%"
    /// gives 10.5 and "3rd" gives 3, while "10 hosts" gives null. A '-' is only taken as the first
    /// character.
    /// </summary>
    static double? LeadingNumber(string s)
    {
        var text = s.Trim();
        var digits = 0;
        while (digits < text.Length && (char.IsDigit(text[digits]) || text[digits] == '.' || (digits == 0 && text[digits] == '-'))) digits++;
        if (digits == 0) return null;

        var rest = text[digits..];
        if (rest.Length > 0 && rest != "%" && rest != "st" && rest != "nd" && rest != "rd" && rest != "th") return null;

        // A run such as "1.2.3" passes the scan but fails to parse, so it gives null and the value
        // falls through to the later checks.
        return double.TryParse(text[..digits], NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : null;
    }

    static int? CompareIps(string a, string b)
    {
        // The dot-count and colon pre-check keeps plain numbers such as "10" from being parsed as
        // addresses.
        static bool LooksLikeIp(string s) => s.Contains(':') || s.Count(ch => ch == '.') == 3;
        if (!LooksLikeIp(a) || !LooksLikeIp(b)) return null;
        if (!System.Net.IPAddress.TryParse(a.Trim(), out var ia) || !System.Net.IPAddress.TryParse(b.Trim(), out var ib)) return null;

        var ba = ia.GetAddressBytes();
        var bb = ib.GetAddressBytes();
        // Addresses of different byte lengths sort by length, so every IPv4 address comes before
        // every IPv6 address.
        if (ba.Length != bb.Length) return ba.Length.CompareTo(bb.Length);
        for (var i = 0; i < ba.Length; i++)
            if (ba[i] != bb[i]) return ba[i].CompareTo(bb[i]);
        return 0;
    }

    internal static string HostPhrase(int n) => $"{n:N0} host{(n == 1 ? "" : "s")}";

    /// <returns>The findings the definition's filters match.</returns>
    public static List<DataRow> Match(DataTable findings, FindingSlideDefinition definition)
    {
        // A rule with no column, or a column the table doesn't have, is dropped. With no rules
        // left, every live row matches.
        var rules = definition.Filters.Where(r => r.Column.Length > 0 && findings.Columns.Contains(r.Column)).ToList();
        return findings.Rows.Cast<DataRow>()
            .Where(r => r.RowState != DataRowState.Deleted)
            .Where(r => rules.Count == 0 || (definition.MatchAll ? rules.All(rule => Matches(r, rule)) : rules.Any(rule => Matches(r, rule))))
            .ToList();
    }

    public static (List<string> Headers, List<string[]> Rows) Build(DataTable findings, FindingSlideDefinition definition, bool hostsFirst = false)
        => Build(findings, definition, hostsFirst, out _);

    public static (List<string> Headers, List<string[]> Rows) Build(DataTable findings, FindingSlideDefinition definition,
        bool hostsFirst, out int findingCount)
    {
        var table = BuildTable(findings, definition, hostsFirst);
        findingCount = table.FindingCount;
        return (table.Headers, table.Rows);
    }

    public static FindingSlideTable BuildTable(DataTable findings, FindingSlideDefinition definition, bool hostsFirst = false)
    {
        // Grouping columns the table lacks are dropped. If none remain, the table is not combined.
        var groupBy = definition.GroupBy.Where(findings.Columns.Contains).Distinct().ToList();
        var combined = groupBy.Count > 0;

        // The count columns exist only in combined tables. A plain table has no such fields to
        // read.
        bool existing(string c) => findings.Columns.Contains(c) || (combined && CountColumns.Contains(c));
        var columns = definition.Columns.Where(existing).ToList();
        var matched = Match(findings, definition);

        Comparer<string> comparer = Comparer<string>.Create(Compare);

        var sorts = new List<(string, bool)>();
        if (definition.SortColumn.Length > 0 && existing(definition.SortColumn))
            sorts.Add((definition.SortColumn, definition.SortDescending));
        // The second sort is used only after a valid first sort, and never on the same column
        // twice.
        if (sorts.Count > 0 && definition.ThenSortColumn.Length > 0 && existing(definition.ThenSortColumn)
            && definition.ThenSortColumn != definition.SortColumn)
            sorts.Add((definition.ThenSortColumn, definition.ThenSortDescending));

        if (!combined)
        {
            var sorted = Sorted(matched, sorts.Select(s => (Func<DataRow, string>)(r => Text(r[s.Item1]))).ToList(), sorts, comparer);
            var rows = sorted.Select(r => columns.Select(c => Text(r[c])).ToArray()).ToList();
            return new FindingSlideTable(columns.Select(Heading).ToList(), columns, rows, matched.Count);
        }

        // The unit separator joins the group-by values so that different splits can't collide.
        // Without it, "ab" + "c" and "a" + "bc" would form the same key.
        var groups = matched.GroupBy(r => string.Join('\u001F', groupBy.Select(c => Text(r[c]))), StringComparer.OrdinalIgnoreCase)
                            .Select(g => g.ToList()).ToList();

        var keys = sorts.Select(s => (Func<List<DataRow>, string>)(g =>
        {
            if (s.Item1 == FindingCount) return g.Count.ToString(CultureInfo.InvariantCulture);
            if (s.Item1 == HostCount) return CountHosts(g).ToString(CultureInfo.InvariantCulture);
            // A group sorts by its extreme value in the sort's own direction. A descending sort
            // uses the group's highest value and an ascending sort its lowest.
            return Extreme(g.Select(r => Text(r[s.Item1])), s.Item2);
        })).ToList();

        var combinedRows = Sorted(groups, keys, sorts, comparer)
            .Select(g => columns.Select(c => Combine(g, c, definition, groupBy, hostsFirst)).ToArray())
            .ToList();

        // Count aggregates get a "(count)" suffix so that the number is not read as a value. Count
        // columns and group-by columns are left unmarked.
        return new FindingSlideTable(columns.Select(c =>
            definition.AggregateOf(c) == FindingAggregate.Count
            && !CountColumns.Contains(c) && !groupBy.Contains(c) ? Heading(c) + " (count)" : Heading(c)).ToList(),
            columns, combinedRows, matched.Count);
    }

    /// <summary>The rows already sorted on the keys, or <paramref name="items"/> itself
    /// where there are none. Stable, so a tie is the order the findings came in.</summary>
    static List<T> Sorted<T>(List<T> items, List<Func<T, string>> keys, List<(string Column, bool Descending)> sorts,
        IComparer<string> comparer)
    {
        // The same list is returned unsorted, not a copy.
        if (keys.Count == 0) return items;
        IOrderedEnumerable<T> sorted = sorts[0].Descending ? items.OrderByDescending(keys[0], comparer) : items.OrderBy(keys[0], comparer);
        for (var k = 1; k < keys.Count; k++)
            sorted = sorts[k].Descending ? sorted.ThenByDescending(keys[k], comparer) : sorted.ThenBy(keys[k], comparer);
        return sorted.ToList();
    }

    /// <summary>The number of distinct hosts in the rows, as keyed by <see cref="HostKey"/>.</summary>
    static int CountHosts(IEnumerable<DataRow> rows)
        => rows.Select(HostKey).Where(k => k.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).Count();

    /// <summary>The key that a row's host is counted by. This is the asset ID, else the IP
    /// address, else the host name. It is empty if the row has none of these.</summary>
    static string HostKey(DataRow r)
    {
        foreach (var column in new[] { "Asset ID", "Host IP", "Hostname" })
        {
            // A table may lack some host columns. A blank value moves on to the next column.
            if (!r.Table.Columns.Contains(column)) continue;
            var value = Text(r[column]);
            if (value.Length > 0) return value;
        }
        return "";
    }

    /// <summary>A combined value where more than one row comes together.</summary>
    static string Combine(List<DataRow> rows, string column, FindingSlideDefinition definition,
        List<string> groupBy, bool hostsFirst)
    {
        if (column == FindingCount) return rows.Count.ToString("N0", CultureInfo.InvariantCulture);
        if (column == HostCount) return CountHosts(rows).ToString("N0", CultureInfo.InvariantCulture);

        // All rows in a group hold the same value here, ignoring case, so the first row's spelling
        // stands for the group.
        if (groupBy.Contains(column)) return Text(rows[0][column]);

        var raw = rows.Select(r => Text(r[column])).Where(v => v.Length > 0);

        switch (definition.AggregateOf(column))
        {
            case FindingAggregate.Count:
                return raw.Distinct(StringComparer.OrdinalIgnoreCase).Count().ToString("N0", CultureInfo.InvariantCulture);
            case FindingAggregate.Highest:
                return Extreme(raw, highest: true);
            case FindingAggregate.Lowest:
                return Extreme(raw, highest: false);
            default:
                break;
        }

        var limit = definition.ListLimit;
        // Host columns list distinct values only, without the per-value host breakdown below.
        if (HostColumns.Contains(column)) return Limited(Distinct(raw), limit);

        var parts = rows.GroupBy(r => Text(r[column]), StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Key.Length > 0).OrderBy(g => g.Key, Comparer<string>.Create(Compare)).ToList();
        // A single distinct value is shown alone, without its hosts.
        if (parts.Count <= 1) return parts.Count == 0 ? "" : parts[0].Key;

        var hostColumn = rows[0].Table.Columns.Contains("Hostname") ? "Hostname" : null;
        return Limited(parts.Select(g =>
        {
            var hosts = hostColumn == null ? "" : Limited(Distinct(g.Select(r => Text(r[hostColumn])).Where(h => h.Length > 0)), limit);
            return hosts.Length == 0 ? g.Key : hostsFirst ? hosts + ": " + g.Key : g.Key + " (" + hosts + ")";
        }).ToList(), limit, ";" + '\n');
    }

    static List<string> Distinct(IEnumerable<string> values)
        => values.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(v => v, Comparer<string>.Create(Compare)).ToList();

    static string Limited(List<string> items, int limit, string separator = ", ")
    {
        // A limit of 0 or less means no limit. For example, 7 items with a limit of 5 give the
        // first five and then " (+2 more)".
        if (limit > 0 && items.Count > limit)
            return string.Join(separator, items.Take(limit)) + $" (+{items.Count - limit:N0} more)";

        return string.Join(separator, items);
    }

    static string Extreme(IEnumerable<string> values, bool highest)
    {
        string? best = null;
        foreach (var v in values)
        {
            if (v.Length == 0) continue;
            // Blank values are skipped, so the result is empty only when every value is blank.
            if (best == null || (highest ? Compare(v, best) > 0 : Compare(v, best) < 0)) best = v;
        }
        return best ?? "";
    }

    public static bool Matches(DataRow row, FindingFilterRule rule)
    {
        var cell = Text(row[rule.Column]);
        var target = rule.Value.Trim();

        // The rule value can hold several values separated by semicolons. The test passes
        // if it passes for any one of them.
        var any = (Func<string, bool> test) =>
        {
            var listed = target.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // With no listed values, the test runs on the empty string. So Is with a blank value
            // matches blank cells, and Contains with a blank value matches every cell.
            return listed.Length > 0 ? listed.Any(test) : test("");
        };

        return rule.Operator switch
        {
            FindingFilterOperator.Is => any(v => string.Equals(cell, v, StringComparison.OrdinalIgnoreCase)),
            FindingFilterOperator.IsNot => !any(v => string.Equals(cell, v, StringComparison.OrdinalIgnoreCase)),
            FindingFilterOperator.Contains => any(v => cell.Contains(v, StringComparison.OrdinalIgnoreCase)),
            FindingFilterOperator.DoesNotContain => !any(v => cell.Contains(v, StringComparison.OrdinalIgnoreCase)),
            FindingFilterOperator.StartsWith => any(v => cell.StartsWith(v, StringComparison.OrdinalIgnoreCase)),
            FindingFilterOperator.IsBlank => cell.Length == 0,
            FindingFilterOperator.IsNotBlank => cell.Length > 0,
            FindingFilterOperator.AtLeast => cell.Length > 0 && Compare(cell, target) >= 0,
            FindingFilterOperator.AtMost => cell.Length > 0 && Compare(cell, target) <= 0,
            _ => true,
        };
    }

    /// <summary>Compare two cell renderings. Severity words sort by rank, IP addresses
    /// by octet (so 10.0.0.9 is not below 10.0.0.10), numbers numerically, dates by
    /// moment, and anything else as text.</summary>
    public static int Compare(string a, string b)
    {
        a ??= "";
        b ??= "";

        // The order of the checks matters. Severity words win over everything else, then IPs, then
        // numbers, then dates. For example, "High" against "Low" is ranked by severity and never
        // compared as text.
        if (SeverityRank(a) is { } ra && SeverityRank(b) is { } rb) return ra.CompareTo(rb);
        if (CompareIps(a, b) is { } ipOrder) return ipOrder;
        if (LeadingNumber(a) is { } na && LeadingNumber(b) is { } nb) return na.CompareTo(nb);
        if (DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out var da)
            && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out var db2))
            return da.CompareTo(db2);

        return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
    }

    // The label for each level, Informational first. A chart uses it for a level that
    // no finding is at.
    static readonly string[] NessusLabels = ["Information", "Low", "Medium", "High", "Critical"];
    static readonly string[] DodWordLabels = ["Information", "Low", "Moderate", "High", "Very High"];
    static readonly string[] DodCatLabels = ["Information", "CAT III", "CAT II", "CAT I", "Very High"];

    /// <summary>The severity column that a definition is about. This is one of its own
    /// columns, else a column that one of its filters uses, else Nessus Severity.</summary>
    public static string SeverityColumnOf(DataTable findings, FindingSlideDefinition d)
        => d.Columns.Concat(d.Filters.Select(f => f.Column)).Append("Nessus Severity").FirstOrDefault(
            c => SeverityColumns.Contains(c) && findings.Columns.Contains(c)) ?? "";

    /// <summary>The level of a severity word, from 0 for Informational up to 4 for the
    /// highest. It is null for a word that is not a severity.</summary>
    public static int? SeverityLevel(string s) => s?.Trim().ToLowerInvariant() switch
    {
        // A Roman numeral on its own is a DOD category, and I is the most severe.
        "i" => 3, "ii" => 2, "iii" => 1,
        _ => SeverityRank(s ?? ""),
    };

    /// <summary>The hex color that a severity word is drawn in on a slide chart. The color
    /// depends on the word's level. It is null for a word that has no level.</summary>
    public static string? SeverityColor(string s) => SeverityLevel(s) switch
    {
        4 => "91243E",
        3 => "DD4B50",
        2 => "F18C43",
        1 => "F8C851",
        0 => "67ACE1",
        _ => null,
    };

    /// <summary>
    /// The input is trimmed and lowered, so " HIGH " ranks the same as "high".
    /// </summary>
    static int? SeverityRank(string s) => s.Trim().ToLowerInvariant() switch
    {
        "info" or "information" or "informational" => 0,
        "low" or "cat iii" => 1,
        "medium" or "cat ii" or "moderate" => 2,
        "high" or "cat i" => 3,
        "critical" or "very high" => 4,
        _ => null,
    };

    /// <summary>The value as text for comparing and for the spreadsheets, dates as a date.</summary>
    public static string Text(object value) => value switch
    {
        null or DBNull => "",
        DateTime when ((DateTime)value) == DateTime.MinValue => "",
        DateTime dt => dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim() ?? "",
    };
}
