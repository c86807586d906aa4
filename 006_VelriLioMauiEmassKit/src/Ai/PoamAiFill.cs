using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Ai;

/// <summary>
/// Drafts individual fields of the POA&amp;M being edited — Impact Description and
/// Milestone Description — each from the library prompt the user has bound to that
/// field on the AI tab.
///
/// Opt-in per field and user-initiated; a blank answer is a real error worth telling
/// the user about.
///
/// Readiness is delegated to <see cref="LlmService.IsReady"/>, which is
/// AiEnabled AND IsConnected.
/// </summary>
public sealed class PoamAiFill
{
    private readonly LlmService _llm;
    private readonly AiPromptStore _prompts;
    private readonly AiSettings _settings;

    public PoamAiFill(LlmService llm, AiPromptStore prompts, AiSettings settings)
    {
        _llm = llm;
        _prompts = prompts;
        _settings = settings;
        // LlmService is app-scoped, so this subscription keeps each PoamAiFill alive as long as
        // the service.
        _llm.StateChanged += (_, _) => ReadyChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The sparkle binds to this. The "ready = enabled AND connected" rule lives in
    /// LlmService.IsReady.
    /// </summary>
    public bool IsReady => _llm.IsReady;

    public event EventHandler? ReadyChanged;

    /// <summary>The library prompt currently bound to <paramref name="fieldKey"/>, or null if none.</summary>
    public AiPrompt? PromptFor(string fieldKey) => _prompts.FindById(_settings.GetFieldPromptId(fieldKey));

    /// <summary>
    /// Renders the bound prompt against <paramref name="item"/>, sends it, and returns the
    /// reply. Throws <see cref="InvalidOperationException"/> on anything that should be
    /// reported to the user rather than swallowed — no connection, no binding, an empty reply.
    /// </summary>
    public async Task<string> GenerateAsync(string fieldKey, PoamUpdateItem item, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(item);

        // Checked before the binding so a user with no connection is told to connect rather than
        // to pick a prompt.
        if (!_llm.IsReady)
        {
            throw new InvalidOperationException("AI is not connected. Open Reports → AI and connect first.");
        }

        var prompt = PromptFor(fieldKey)
            ?? throw new InvalidOperationException(
                $"No prompt is bound to {DisplayNameFor(fieldKey)}. Pick one on Reports → AI → Prompts.");

        var rendered = PoamPromptRenderer.Render(prompt.Template, item);
        // Trimmed so a reply of only whitespace or newlines is rejected below as empty.
        var reply = (await _llm.SendPromptAsync(rendered, cancellationToken)).Trim();

        if (string.IsNullOrWhiteSpace(reply))
        {
            throw new InvalidOperationException("The model returned an empty response.");
        }

        return reply;
    }

    private static string DisplayNameFor(string fieldKey)
        => AiFields.All.FirstOrDefault(f => f.Key == fieldKey).Name ?? fieldKey;
}

/// <summary>
/// The capability fields a library prompt can be bound to (AiSettings.GetFieldPromptId) —
/// the single source for the POA&M editor's sparkles and the AI tab's field → prompt bindings.
/// A new field lands here AND in PoamUpdateItem AND PoamPromptRenderer.Render (the renderer is
/// the single place tokens bind to fields).
/// </summary>
public static class AiFields
{
    public const string ImpactDescription = nameof(ImpactDescription);
    public const string MilestoneDescription = nameof(MilestoneDescription);

    /// <summary>(key, display name) in the order the AI-tab bindings rows show.</summary>
    public static readonly System.Collections.Generic.IReadOnlyList<(string Key, string Name)> All =
        new[]
        {
            (ImpactDescription, "Impact Description"),
            (MilestoneDescription, "Milestone Description"),
        };
}
