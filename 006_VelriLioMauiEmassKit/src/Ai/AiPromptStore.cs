using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace VelriLio.Maui.EmassKit.Ai;

/// <summary>
/// Holds the prompt library and persists it to a JSON file in the app's data folder
/// (FileSystem.AppDataDirectory). Every mutation saves immediately, so the file is always the
/// source of truth — no explicit "save" step to forget.
///
///   1. Seeding is add-if-missing, keyed on the seeded built-ins ledger. The file stores the id of
///      every built-in it has ever injected, so a built-in the user deletes stays deleted across
///      restarts. A built-in added to the app later is injected at the top on upgrade without
///      clobbering anything the user edited.
///
///   2. RestoreDefaults is the one path that may overwrite a built-in, and it replaces the
///      built-ins (by id) in place rather than appending.
/// </summary>
public sealed class AiPromptStore
{
    public const string ImpactDescriptionId = "builtin-impact-description";
    public const string MilestoneDescriptionId = "builtin-milestone-description";

    private readonly string _filePath;
    public ObservableCollection<AiPrompt> Prompts { get; } = new();
    // Ids of the built-ins this store has already injected — the seeding ledger (see above).
    private readonly HashSet<string> _seeded = new(StringComparer.Ordinal);

    public AiPromptStore() : this(Path.Combine(FileSystem.AppDataDirectory, "emasskit-ai-prompts.json"))
    {
    }

    /// <summary>Exposed for tests so they can point at a temp file; production uses the default ctor.</summary>
    public AiPromptStore(string filePath)
    {
        _filePath = filePath;
        Load();
    }

    /// <summary>Fires after any change to built-ins AND custom prompts — both live in the same file, so both count.</summary>
    public event EventHandler? PromptsChanged;

    public AiPrompt? FindById(string? id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        // Id comparison is ordinal and case-sensitive, the same as the _seeded ledger.
        return Prompts.FirstOrDefault(p => p.Id == id);
    }

    /// <summary>Adds a new prompt, or — if Id already exists — overwrites that prompt's Name and Template in place (no duplicates).</summary>
    public void AddOrUpdate(AiPrompt prompt)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        var existing = FindById(prompt.Id);
        if (existing is null)
        {
            // The caller's instance is stored as given, so later edits to that object change the
            // library in memory without a save.
            Prompts.Add(prompt);
        }
        else
        {
            existing.Name = prompt.Name;
            existing.Template = prompt.Template;
            // Assigning the same instance back to its slot raises a Replace notification, so bound
            // lists refresh the edited Name and Template even though AiPrompt raises no change
            // events itself.
            Prompts[Prompts.IndexOf(existing)] = existing;
        }
        Save();
    }

    public void Delete(string id)
    {
        var existing = FindById(id);
        if (existing is null) return;
        // Deleted ids are NOT removed from _seeded: if this was a built-in, the id staying
        // here is exactly what stops Load re-injecting it on the next start.
        Prompts.Remove(existing);
        Save();
    }

    /// <summary>
    /// Resets each shipped built-in to its factory Name and Template, replacing the prompt in
    /// place by id so it keeps its position in the list. Any built-in the user deleted is put
    /// back (and re-marked as seeded) at the top. Custom prompts are untouched. This is the one
    /// path that overwrites a built-in — see the class notes.
    /// </summary>
    public void RestoreDefaults()
    {
        foreach (var defaultPrompt in BuildDefaults())
        {
            // Re-marking the id as seeded keeps Load from treating a restored built-in as new on
            // the next start.
            _seeded.Add(defaultPrompt.Id);
            var existing = FindById(defaultPrompt.Id);
            if (existing is null)
            {
                // Inserting at 0 for each default in turn places the restored built-ins at the top
                // in reverse order of BuildDefaults.
                Prompts.Insert(0, defaultPrompt);
            }
            else
            {
                existing.Name = defaultPrompt.Name;
                existing.Template = defaultPrompt.Template;
                Prompts[Prompts.IndexOf(existing)] = existing;
            }
        }
        Save();
    }

    private void Load()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                var lib = JsonSerializer.Deserialize<PromptLibrary>(File.ReadAllText(_filePath));
                // A file whose prompt list is empty is treated like a missing file and reseeded,
                // so deleting every prompt brings all the built-ins back on the next start.
                if (lib?.Prompts is { Count: > 0 })
                {
                    foreach (var p in lib.Prompts) Prompts.Add(p);
                    foreach (var id in lib.SeededBuiltIns) _seeded.Add(id);

                    // Seed any built-in this version ships that has never been injected.
                    // Keyed on the seeding ledger, NOT on Prompts.Contains — otherwise a built-in
                    // the user deleted would be resurrected here on every restart.
                    var unseeded = BuildDefaults().Where(d => !_seeded.Contains(d.Id)).ToList();
                    if (unseeded.Count > 0)
                    {
                        // Inserting at index i keeps the new built-ins at the top in their
                        // BuildDefaults order, ahead of everything the user already had.
                        for (var i = 0; i < unseeded.Count; i++)
                        {
                            Prompts.Insert(i, unseeded[i]);
                            _seeded.Add(unseeded[i].Id);
                        }
                        // Saving only when something was injected avoids rewriting the file on
                        // every ordinary start.
                        Save();
                    }
                    return;
                }
            }
        }
        catch
        {
            // Unreadable or corrupt file — fall through to a clean seed rather than launching empty.
            Prompts.Clear();
            // Both are cleared because the failure may come partway through adding the file's
            // prompts, and a half-loaded list must not mix with the fresh seed.
            _seeded.Clear();
        }

        // Reached on a missing file, an empty library, or a failed read; all of these start from
        // every built-in and mark each one seeded.
        foreach (var p in BuildDefaults()) { Prompts.Add(p); _seeded.Add(p.Id); }
        Save();
    }

    private void Save()
    {
        try
        {
            var dir = Path.GetDirectoryName(_filePath);
            // A bare file name has no directory part, so directory creation is skipped for it.
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var lib = new PromptLibrary
            {
                Prompts = Prompts.ToList(),
                SeededBuiltIns = _seeded.ToList(),
            };
            File.WriteAllText(_filePath, JsonSerializer.Serialize(lib, JsonOptions));
        }
        catch
        {
            // A read-only data dir shouldn't crash the app; the prompt still lives in memory for this session.
        }
        // Raised even when the write failed, because the in-memory list did change and bound views
        // must still refresh.
        PromptsChanged?.Invoke(this, EventArgs.Empty);
    }

    private static List<AiPrompt> BuildDefaults() => new()
    {
        new AiPrompt
        {
            Id = ImpactDescriptionId,
            Name = "Impact Description",
            IsBuiltIn = true,
            Template = "You are assisting with DoD RMF POA&M documentation. Write the Impact Description for the POA&M item below: what the organization stands to lose if this weakness is exploited before it is remediated.\n\nWrite 2-4 sentences, present tense, plain text, no markdown, no preamble and no closing summary. Describe consequences to confidentiality, integrity or availability in terms of this system. Ground every statement in the vulnerability description below — do not invent mission details, data types or system names that are not given, and do not restate the remediation.\n\nSecurity Checks: {SecurityChecks}\nRaw Severity: {RawSeverity}\nDevices affected: {DeviceCount}\n\nVulnerability Description:\n{Description}\n\nRespond with only the Impact Description text.",
        },
        new AiPrompt
        {
            Id = MilestoneDescriptionId,
            Name = "Milestone Description",
            IsBuiltIn = true,
            Template = "You are assisting with DoD RMF POA&M documentation. Write a milestone description for the POA&M item below: the concrete remediation step the team will carry out.\n\nWrite one or two sentences, future tense, plain text, no markdown, no preamble. State the action and what it changes. Ground it in the vulnerability description below — do not invent tooling, owners or dates that are not given.\n\nSecurity Checks: {SecurityChecks}\nRaw Severity: {RawSeverity}\n\nVulnerability Description:\n{Description}\n\nRespond with only the milestone description text.",
        },
    };

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private sealed class PromptLibrary
    {
        /// <summary>
        /// A deserialized file missing this property keeps the empty default rather than null.
        /// </summary>
        public List<AiPrompt> Prompts { get; set; } = new();
        // Built-ins the store has already injected — the ledger that keeps a deleted built-in
        // deleted. Absent in a pre-ledger file, so older libraries read as having seeded nothing.
        public List<string> SeededBuiltIns { get; set; } = new();
    }
}
