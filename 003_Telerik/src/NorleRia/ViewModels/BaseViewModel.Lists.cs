using System.Collections;

namespace NorleRia.ViewModels;

/// <summary>The selection rules the list editors' grids share.</summary>
public abstract partial class BaseViewModel
{
    /// <summary>
    /// True when a selection change may open its row: a first pick or a move from one row to
    /// another. A change that drops several rows at once (clearing or inverting a multi-selection)
    /// opens nothing.
    /// </summary>
    public static bool ShouldAutoOpenFile(IList? removedItems) => removedItems is not { Count: > 1 };

    /// <summary>True when both lists hold the same items, in any order.</summary>
    public static bool IsSameListSelection(IList? first, IList? second) =>
        (first?.Count ?? 0) == (second?.Count ?? 0)
        && (first is null || first.Cast<object>().All(item => second!.Contains(item)));
}
