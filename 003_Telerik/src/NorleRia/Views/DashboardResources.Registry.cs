using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;

namespace NorleRia.Views;

public partial class DashboardResources : ResourceDictionary
{
    /// <summary>
    /// Loads every style and template up front so lookups by key or class succeed. Styles are added
    /// by class, so only Borders that name "card", "kpi" or "panel" pick them up.
    /// </summary>
    private void AddTemplates()
    {
        Add("ChipSeverity", ChipTemplate("Severity"));
        Add("ChipDodSeverity", ChipTemplate("Calculated Severity"));
        Add("ChipStigSeverity", ChipTemplate("STIG Severity"));
        Add("CountVeryHigh", CountTemplate("Very High"));
        Add("CountCritical", CountTemplate("Critical"));
        Add("CountHigh", CountTemplate("High"));
        Add("CountMedium", CountTemplate("Medium"));
        Add("CountLow", CountTemplate("Low"));

        // The styles set no StrokeShape and no dynamic colours: a shape in a setter is one element
        // every styled Border takes as its child, and a dynamic resource in a class style re-applies
        // the style for every resource key as a tab loads, which stalled the page for minutes.
        var cardStyle = new Style(typeof(Border)) { Class = "card" };
        cardStyle.Setters.Add(new Setter { Property = Border.PaddingProperty, Value = new Thickness(12) });
        cardStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(5) });
        cardStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 150d });
        cardStyle.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 0d });
        Add(cardStyle);

        var kpiStyle = new Style(typeof(Border)) { Class = "kpi" };
        kpiStyle.Setters.Add(new Setter { Property = Border.PaddingProperty, Value = new Thickness(12, 9) });
        kpiStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4) });
        kpiStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 132d });
        kpiStyle.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 1d });
        Add(kpiStyle);

        var panelStyle = new Style(typeof(Border)) { Class = "panel" };
        panelStyle.Setters.Add(new Setter { Property = Border.PaddingProperty, Value = new Thickness(14) });
        panelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4) });
        panelStyle.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 1d });
        Add(panelStyle);

        Add("SeverityLegendItem", new DataTemplate(LoadChartSegmentLegendItem));
        Add("AgingRowTemplate", CreateAgingRowTemplate());
        Add("EpssRowTemplate", CreateEpssRowTemplate());
        Add("RemediationSeverityTemplate", CreateRemediationSeverityRowTemplate());
        Add("MonthFlowTemplate", new DataTemplate(new MonthFlowTemplate().LoadDataTemplate));
        Add("TopFindingTemplate", new DataTemplate(CreateTopFindingRow));
        Add("TopHostTemplate", CreateTopHostTemplate());
        Add("ScanInfoFieldTemplate", ScanInfoFieldTemplate());
        Add("ScanPluginCardTemplate", CreateScanPluginDetailTemplate());
        Add("ComplianceChipTemplate", ChipTemplate("Compliance", "ComplianceToColorConverter"));
    }

    /// <summary>A grid cell showing one column's text, coloured by the converter under <paramref name="converterKey"/>.</summary>
    private DataTemplate ChipTemplate(string column, string converterKey = "SeverityToColorConverter") => new(() =>
    {
        var label = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        label.SetBinding(Label.TextProperty, new Binding($"[{column}]"));
        label.SetBinding(Label.TextColorProperty, new Binding($"[{column}]", converter: FindConverter(converterKey)));
        return label;
    });

    /// <summary>A grid cell showing one severity column's count, right-aligned.</summary>
    private static DataTemplate CountTemplate(string column) => new(() =>
    {
        var label = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center };
        label.SetBinding(Label.TextProperty, new Binding($"[{column}]"));
        label.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        return label;
    });

    /// <summary>One "label: value" line of the scan parameters.</summary>
    private static DataTemplate ScanInfoFieldTemplate() => new(() =>
    {
        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(new GridLength(160)), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 8 };
        var label = new Label { FontSize = 12 };
        label.SetBinding(Label.TextProperty, nameof(Helpers.ScanInfoField.Label));
        label.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        var value = new Label { FontSize = 12, LineBreakMode = LineBreakMode.WordWrap };
        value.SetBinding(Label.TextProperty, nameof(Helpers.ScanInfoField.Value));
        grid.Add(label, 0);
        grid.Add(value, 1);
        return grid;
    });
}
