using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace VelriLio.Maui.DataGridKit.Commands;

/// <summary>
/// Attached property carrying free-form, app-supplied facts (e.g. Filters/Sorting scope) that
/// ride along into the exported report. Generic on purpose:
/// the library has no knowledge of the host app's domain.
/// </summary>
public static class GridExportInfo
{
    /// <summary>
    /// Defaults to null, so GetLines returns null for a view where Lines was never set; readers
    /// must handle that.
    /// </summary>
    public static readonly BindableProperty LinesProperty =
        BindableProperty.CreateAttached(
            "Lines",
            typeof(IReadOnlyList<KeyValuePair<string, string>>),
            typeof(GridExportInfo),
            default(IReadOnlyList<KeyValuePair<string, string>>));

    /// <summary>
    /// Each pair is a label and a value supplied by the app, with no format imposed by the library.
    /// </summary>
    public static IReadOnlyList<KeyValuePair<string, string>>? GetLines(BindableObject view)
        => (IReadOnlyList<KeyValuePair<string, string>>?)view.GetValue(LinesProperty);

    public static void SetLines(BindableObject view, IReadOnlyList<KeyValuePair<string, string>>? value)
        => view.SetValue(LinesProperty, value);
}
