using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Services;
namespace VelriLio.Maui.EmassKit.ViewModels;
/// <summary>The selected prompt for one report field. Notifies the supplied callback the moment
/// the selection moves rather than waiting for a save step.</summary>
public partial class AiFieldPromptBinding : ObservableObject
{
private readonly Action<AiFieldPromptBinding> _changed;
public AiFieldPromptBinding(string fieldKey, string displayName, string? promptName, Action<AiFieldPromptBinding> changed)
{
	FieldKey = fieldKey; DisplayName = displayName; _promptName = promptName; _changed = changed;
}
public string FieldKey { get; }
public string DisplayName { get; }
/// <summary>The prompt's presentation name, which is what the option list is bound on.</summary>
[ObservableProperty] private string? _promptName;
/// <summary>
/// Fires on every change made through the generated setter, but not for the value given to the
/// constructor, which writes the field directly.
/// </summary>
partial void OnPromptNameChanged(string? value) => _changed(this);
}
/// <summary>One correction, presented for review with its value "from → to" spelled out so the
/// isso can see exactly what would change before anything is written.</summary>
public sealed partial class CorrectionProposal : ObservableObject
{
public CorrectionProposal(PoamCorrection correction, string kindName)
{
	Correction = correction;
	KindName = kindName;
	// Only fixes with Derived confidence start selected; a correction with no Fix, or one whose
	// Fix is a suggestion of any other confidence, starts unselected and must be ticked by hand.
	IsSelected = correction.Fix is { Confidence: PoamFixConfidence.Derived };
}
public PoamCorrection Correction { get; }
public string KindName { get; }
/// <summary>
/// An entry with no PoamItemId has not been stored yet, so "(new)" is shown in its place.
/// </summary>
public string PoamItemId => Correction.Item.PoamItemId ?? "(new)";
public string SecurityChecks => Correction.Item.SecurityChecks ?? "";
public string Detail => Correction.Detail;
public bool IsError => Correction.Severity == CorrectionSeverity.Error;
public string Field => Correction.Fix?.Field ?? "";
public string CurrentValue => Correction.Fix?.CurrentDisplay ?? "";
public string ProposedValue => Correction.Fix?.ProposedDisplay ?? "";
/// <summary>The fixes computed by deduction (<see cref="PoamFixConfidence.Derived"/>) are the
/// ones preselected; a suggested value — a date supplied as a fallback — is marked
/// so the isso knows to check it first.</summary>
public bool IsSuggestion => Correction.Fix?.IsSuggestion ?? false;
/// <summary>
/// A correction with no Fix reads "No automatic fix", and CanApply is false for the same case, so
/// the two stay in step.
/// </summary>
public string ConfidenceText => Correction.Fix is null ? "No automatic fix"
	: Correction.Fix.IsSuggestion ? "Suggested — review the date" : "From the scan";
public bool CanApply => Correction.Fix is not null;

[ObservableProperty] private bool _isSelected;
}
