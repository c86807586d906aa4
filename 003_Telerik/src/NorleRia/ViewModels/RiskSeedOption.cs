using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.EmassKit.Services;

namespace NorleRia.ViewModels;

/// <summary>
/// One row of the risk seeds: a raw scan severity, the Severity / Relevance of Threat / Impact it
/// seeds, and the Likelihood and Residual Risk the kit derives from them. Each pick is saved at once.
/// </summary>
public sealed partial class RiskSeedOption : ObservableObject
{
    readonly Action<RiskSeedOption> _write;
    readonly bool _loading;

    public RiskSeedOption(string rawSeverity, RiskSeed seed, Action<RiskSeedOption> write)
    {
        RawSeverity = rawSeverity;
        _write = write;
        _loading = true;
        Severity = seed.Severity;
        RelevanceOfThreat = seed.RelevanceOfThreat;
        Impact = seed.Impact;
        _loading = false;
    }

    public string RawSeverity { get; }
    public IReadOnlyList<string> Levels { get; } = PoamRiskRules.Levels;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Likelihood), nameof(ResidualRisk))]
    string? _severity;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Likelihood), nameof(ResidualRisk))]
    string? _relevanceOfThreat;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ResidualRisk))]
    string? _impact;

    public string Likelihood => PoamRiskRules.Combine(Severity, RelevanceOfThreat) ?? "";
    public string ResidualRisk => PoamRiskRules.Combine(Likelihood, Impact) ?? "";

    partial void OnSeverityChanged(string? value) => Save();
    partial void OnRelevanceOfThreatChanged(string? value) => Save();
    partial void OnImpactChanged(string? value) => Save();

    void Save()
    {
        if (!_loading) _write(this);
    }
}
