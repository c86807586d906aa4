using System;

namespace VelriLio.Maui.EmassKit.Ai;

/// <summary>
/// One saved prompt. The Template is the text sent to the connected model, with
/// {FieldName} tokens replaced from the selected POA&M item (<see cref="PoamPromptRenderer"/>).
///
/// Id is a plain string (a guid) rather than an int so the JSON file stays hand-editable and
/// the built-ins can use stable, readable ids. These records are app-level, not user mission
/// data, so this is a plain file-backed store.
/// </summary>
public sealed class AiPrompt
{
    /// <summary>
    /// A new prompt gets a 32-character hex guid with no dashes; built-ins replace it with their
    /// fixed readable id so the seeding ledger can recognise them across versions.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = string.Empty;
    public string Template { get; set; } = string.Empty;

    /// <summary>
    /// True for the shipped defaults. A built-in can be renamed and its Template edited like a
    /// custom prompt; RestoreDefaults resets its Name and Template.
    /// Persisted in the file like any other field, so the flag round-trips.
    /// </summary>
    public bool IsBuiltIn { get; set; }
}
