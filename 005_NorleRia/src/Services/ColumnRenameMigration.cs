using System.Text.Json;
using System.Text.Json.Nodes;

namespace NorleRia.Services;

/// <summary>
/// Rewrites persisted references to renamed data columns as the app starts, so saved layouts, filters, and
/// drawer toggles follow the column instead of silently dropping it.
/// </summary>
public static class ColumnRenameMigration
{
    /// <summary>
    /// Completion is recorded under this key. Renaming it would run the migration again on every
    /// existing install.
    /// </summary>
    public const string DoneFlag = "migrate.columns.calculatedSeverity";
    public const string BackupSuffix = ".before-column-rename.bak";

    /// <summary>Old column name, matched case-sensitively, to its new name.</summary>
    public static readonly IReadOnlyDictionary<string, string> Renames =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["DOD Severity"] = "Calculated Severity",
        };

    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

    private static readonly string[] DrawerTabKeys = ["vuln", "risk", "poam", "ports"];

    /// <summary>Runs once per install; later starts are a single preference read.</summary>
    public static void RunOnce(string appDataDirectory, IPreferencesStore prefs, Action<string>? log = null)
    {
        try
        {
            // The flag is set only after every step. An exception before that retries the whole
            // migration next launch, but a file TryMigrate leaves as it was is not retried once
            // the flag is set.
            if (prefs.Get(DoneFlag, false))
            {
                return;
            }

            var layoutDir = Path.Combine(appDataDirectory, "GridStates");
            if (Directory.Exists(layoutDir))
            {
                foreach (var file in Directory.GetFiles(layoutDir, "*.json"))
                {
                    TryMigrate(file, MigrateGridStateJson, log);
                }
            }

            var slidesPath = Path.Combine(appDataDirectory, "slide-definitions.json");
            if (File.Exists(slidesPath))
            {
                TryMigrate(slidesPath, MigrateSlideDefinitionsJson, log);
            }

            MigrateDrawerFieldChoices(prefs);

            prefs.Set(DoneFlag, true);
        }
        catch (Exception ex)
        {
            log?.Invoke($"Column rename migration stopped: {ex.Message}");
        }
    }

    /// <summary>Returns rewritten JSON, or <c>null</c> when no reference needed changing.</summary>
    public static string? MigrateGridStateJson(string json)
    {
        if (JsonNode.Parse(json) is not JsonObject root)
        {
            return null;
        }

        var changed = false;
        // Each top-level property is one saved layout. Values that are not objects are skipped.
        foreach (var (_, node) in root)
        {
            if (node is not JsonObject layout)
            {
                continue;
            }

            // A bool |= does not short-circuit, so every rename runs even after one has changed
            // something.
            changed |= RenameInArray(Prop(layout, "columns"), "key");
            changed |= RenameInArray(Prop(layout, "sort"), "propertyName");
            changed |= RenameInArray(Prop(layout, "group"), "propertyName");
            changed |= RenameFilters(Prop(layout, "filters"));
        }

        return changed ? root.ToJsonString(WriteOptions) : null;
    }

    /// <summary>Returns rewritten JSON for the slide definition list, or <c>null</c> if nothing changed.</summary>
    public static string? MigrateSlideDefinitionsJson(string json)
    {
        if (JsonNode.Parse(json) is not JsonArray definitions)
        {
            return null;
        }

        var changed = false;
        foreach (var node in definitions)
        {
            if (node is not JsonObject definition)
            {
                continue;
            }

            if (Prop(definition, "Columns") is JsonArray columns)
            {
                for (var i = 0; i < columns.Count; i++)
                {
                    if (NewName(columns[i]) is { } renamed)
                    {
                        // Slide column entries are plain strings, not objects.
                        columns[i] = renamed;
                        changed = true;
                    }
                }
            }

            changed |= RenameValue(definition, "SortColumn");
            changed |= RenameValue(definition, "ThenSortColumn");
            changed |= RenameInArray(Prop(definition, "Filters"), "Column");
        }

        return changed ? definitions.ToJsonString(WriteOptions) : null;
    }

    /// <summary>
    /// Moves a drawer visibility the user turned off onto the new column name.
    /// Columns shown by default need nothing: the app seeds the new name on.
    /// </summary>
    public static void MigrateDrawerFieldChoices(IPreferencesStore prefs)
    {
        foreach (var tabKey in DrawerTabKeys)
        {
            foreach (var (oldColumn, newColumn) in Renames)
            {
                var oldKey = $"drawer.{tabKey}.{oldColumn}";
                // Defaults to true, so only an explicit false is moved. The old key is then
                // removed, which makes a rerun find nothing to do.
                if (prefs.Get(oldKey, true))
                {
                    continue;
                }

                prefs.Set($"drawer.{tabKey}.{newColumn}", false);
                prefs.Remove(oldKey);
            }
        }
    }

    /// <summary>
    /// Reads, migrates and rewrites one file. A backup of the original is kept beside it; the write goes through a
    /// temp file so a crash mid-write never leaves a truncated layout or definition list.
    /// </summary>
    private static void TryMigrate(string path, Func<string, string?> migrate, Action<string>? log)
    {
        try
        {
            var migrated = migrate(File.ReadAllText(path));
            if (migrated is null)
            {
                return;
            }

            var backup = path + BackupSuffix;
            // The backup is written only if absent, so a rerun never replaces the first untouched
            // copy.
            if (!File.Exists(backup))
            {
                File.Copy(path, backup);
            }

            var temp = path + ".tmp";
            File.WriteAllText(temp, migrated);
            File.Move(temp, path, overwrite: true);
        }
        catch (Exception ex)
        {
            log?.Invoke($"Column rename: left {Path.GetFileName(path)} as it was ({ex.Message})");
        }
    }

    private static bool RenameFilters(JsonNode? filters)
    {
        if (filters is not JsonArray items)
        {
            return false;
        }

        var changed = false;
        foreach (var node in items)
        {
            if (node is JsonObject filter)
            {
                changed |= RenameValue(filter, "propertyName");
                // Filter groups nest through children, so the rename recurses into them.
                changed |= RenameFilters(Prop(filter, "children"));
            }
        }

        return changed;
    }

    private static bool RenameInArray(JsonNode? array, string property)
    {
        if (array is not JsonArray items)
        {
            return false;
        }

        var changed = false;
        foreach (var node in items)
        {
            if (node is JsonObject item)
            {
                changed |= RenameValue(item, property);
            }
        }

        return changed;
    }

    /// <summary>Compares names the way grid state does, which ignores case.</summary>
    private static bool RenameValue(JsonObject obj, string property)
    {
        // Takes the first key matching case-insensitively. The rewrite keeps that key's original
        // casing.
        var key = obj.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, property, StringComparison.OrdinalIgnoreCase));
        if (key is null || NewName(obj[key]) is not { } renamed)
        {
            return false;
        }

        obj[key] = renamed;
        return true;
    }

    private static JsonNode? Prop(JsonObject obj, string property)
        => obj.FirstOrDefault(p => string.Equals(p.Key, property, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>
    /// Only string values are renamed. The old name itself must match exactly, including case.
    /// </summary>
    private static string? NewName(JsonNode? value)
        => value is JsonValue v && v.TryGetValue<string>(out var name) && Renames.TryGetValue(name, out var renamed)
            ? renamed
            : null;
}
