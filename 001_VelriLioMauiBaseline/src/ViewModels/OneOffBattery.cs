using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// A one-off battery the Batteries page can spin up on demand —
/// deliberately not among the definition-library batteries
/// buildable from STIG definitions, ACAS being one example.
/// </summary>
public sealed class OneOffBattery
{
    /// <summary>What the Batteries page shows for this entry.</summary>
    public required string Label { get; init; }

    /// <summary>Mints a fresh, unsaved instance of this battery.</summary>
    public required Func<StigEntry> CreateTemplate { get; init; }

    /// <summary>Every built-in one-off battery.</summary>
    public static IReadOnlyList<OneOffBattery> BuiltIn { get; } =
    [
        new OneOffBattery
        {
            // CreateTemplate holds a method group, not an entry, so each call mints a separate
            // unsaved StigEntry and nothing is shared between runs.
            Label = "ACAS (Assured Compliance Assessment Solution)",
            CreateTemplate = BaselineOperations.CreateAcasEntry,
        },
    ];
}
