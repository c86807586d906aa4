/*
 * Builds in code the row template for a per-severity remediation summary, where each row is an
 * eight-column grid of labels bound to a RemediationSeverityRow. The template calls
 * LoadRemediationSeverityRow to build each row's content. Value labels share one factory for size,
 * right alignment and a theme-driven color. The severity label's color converter is looked up in
 * this dictionary first, then in the application's resources.
 */
using NorleRia.Helpers;

namespace NorleRia.Views;

/// <summary>
/// Lightweight code-behind for reusable dashboard resources.
/// </summary>
public partial class DashboardResources : ResourceDictionary
{
    /// <summary>
    /// Row template for the per-severity remediation summary.
    /// </summary>
    internal DataTemplate CreateRemediationSeverityRowTemplate() => new DataTemplate(LoadRemediationSeverityRow);

    private object LoadRemediationSeverityRow()
    {
        // Column 0 has a fixed width of 110 for the severity name, and the seven value columns
        // split the remaining width equally.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(110)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 2,
            Padding = new Thickness(0, 3)
        };

        var severity = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center
        };
        severity.SetBinding(Label.TextProperty, static (RemediationSeverityRow row) => row.Severity);
        // The text color binds to the same Severity value as the text, which the converter maps to
        // a color.
        severity.SetBinding(Label.TextColorProperty, static (RemediationSeverityRow row) => row.Severity,
            converter: (IValueConverter)FindResource("SeverityToColorConverter"));
        // Each column index matches the field order: severity 0, deadline 1, fixed 2, on-time 3,
        // median 4, p90 5, open 6, overdue 7.
        grid.Add(severity, 0);

        var deadline = CreateValueLabel("RadOnSurfaceColor");
        deadline.SetBinding(Label.TextProperty, static (RemediationSeverityRow row) => row.DeadlineDays);
        grid.Add(deadline, 1);

        var fixedCount = CreateValueLabel("RadOnSurfaceColor");
        fixedCount.SetBinding(Label.TextProperty, static (RemediationSeverityRow row) => row.Fixed);
        grid.Add(fixedCount, 2);

        var onTime = CreateValueLabel("RadOnSurfaceColor", bold: true);
        onTime.SetBinding(Label.TextProperty, static (RemediationSeverityRow row) => row.OnTime);
        grid.Add(onTime, 3);

        var median = CreateValueLabel("RadOnSurfaceColor");
        median.SetBinding(Label.TextProperty, static (RemediationSeverityRow row) => row.MedianDays);
        grid.Add(median, 4);

        var p90 = CreateValueLabel("RadOnSurfaceColor");
        p90.SetBinding(Label.TextProperty, static (RemediationSeverityRow row) => row.P90Days);
        grid.Add(p90, 5);

        var open = CreateValueLabel("RadOnSurfaceColor");
        open.SetBinding(Label.TextProperty, static (RemediationSeverityRow row) => row.Open);
        grid.Add(open, 6);

        // Overdue is the only value label drawn in the error color, in bold.
        var overdue = CreateValueLabel("RadErrorOnSurfaceColor", bold: true);
        overdue.SetBinding(Label.TextProperty, static (RemediationSeverityRow row) => row.Overdue);
        grid.Add(overdue, 7);

        return grid;
    }

    private static Label CreateValueLabel(string colorKey, bool bold = false)
    {
        var label = new Label
        {
            FontSize = 12,
            HorizontalTextAlignment = TextAlignment.End
        };
        if (bold)
            label.FontAttributes = FontAttributes.Bold;
        // A dynamic resource resolves the color by key at runtime and follows later changes to
        // that resource.
        label.SetDynamicResource(Label.TextColorProperty, colorKey);
        return label;
    }

    /// <summary>
    /// This is a one-time lookup, unlike the dynamic color binding. It returns null when the key is
    /// not in this dictionary and there is no current application.
    /// </summary>
    private object FindResource(string key)
    {
        if (TryGetValue(key, out var value))
            return value;
        return Application.Current?.Resources[key];
    }
}
