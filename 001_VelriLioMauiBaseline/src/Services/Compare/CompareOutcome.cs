namespace VelriLio.Maui.Baseline.Services.Compare;

/// <summary>How one host compares between the baseline and the source file.</summary>
public enum CompareOutcome
{
    Match,
    Differs,
    OnlyInBaseline,
    OnlyInSource,
}

/// <summary>How one field differs.</summary>
public enum DifferenceKind
{
    Changed,
    BlankInSource,
    BlankInBaseline,
}
