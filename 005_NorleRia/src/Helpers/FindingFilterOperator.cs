namespace NorleRia.Helpers;

/// <summary>How a slide filter rule compares a column with its value (<see cref="FindingFilterRule.Operators"/> gives the labels).</summary>
public enum FindingFilterOperator
{
    Is,
    IsNot,
    Contains,
    DoesNotContain,
    StartsWith,
    IsBlank,
    IsNotBlank,
    AtLeast,
    AtMost,
}

/// <summary>What a combined slide row shows for a column across the findings it folds together.</summary>
public enum FindingAggregate
{
    Values,
    Count,
    Highest,
    Lowest,
}
