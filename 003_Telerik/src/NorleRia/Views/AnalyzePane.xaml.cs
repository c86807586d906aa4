/*
 * Sets up a findings data grid pane. After loading the markup, it assigns cell templates to three
 * severity columns and forwards the drawer's close request to the view model's command. It also
 * ties grid layout persistence and row selection to an AnalyzePaneViewModel binding context. The
 * calculated-severity badge is built in code, binding a RadBorder and its label to the row's
 * "Calculated Severity" column through a color converter found in the pane's resources, or else
 * the application's.
 */
using System.Data;
using NorleRia.ViewModels;
using Telerik.Maui.Controls;
using VelriLio.Maui.DataGridKit;

namespace NorleRia.Views;

public partial class AnalyzePane : ContentView
{
    public AnalyzePane()
    {
        // InitializeComponent must run first, since the columns and drawer it creates are used in
        // the next lines.
        InitializeComponent();
        calculatedSeverityColumn.CellContentTemplate = CreateSeverityBadgeTemplate();
        // Each vr made by this template is given this pane as its root.
        nessusSeverityColumn.CellContentTemplate = new DataTemplate(() => new vr { root = this }.LoadDataTemplate());
        stigSeverityColumn.CellContentTemplate = new DataTemplate(() => new vs().LoadDataTemplate());
        // The cast with ?. makes a close request do nothing when the binding context is not an
        // AnalyzePaneViewModel.
        drawer.CloseRequested += (_, _) => (BindingContext as AnalyzePaneViewModel)?.CloseDrawerCommand.Execute(null);
    }

    // The grid's layout is saved under the view's own key, so each tab keeps its own.
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (BindingContext is AnalyzePaneViewModel vm)
            GridPersistence.SetKey(findingsGrid, vm.PersistenceKey);
    }

    private void OnFindingsSelectionChanged(object? sender, Telerik.Maui.Controls.DataGrid.DataGridSelectionChangedEventArgs e)
    {
        // Only a selected DataRowView opens; a cleared selection or any other item type is
        // ignored.
        if (BindingContext is AnalyzePaneViewModel vm && findingsGrid.SelectedItem is DataRowView row)
            vm.OpenRow(row);
    }

    private sealed partial class vr
    {
        internal AnalyzePane? root;
    }

    private DataTemplate CreateSeverityBadgeTemplate()
    {
        return new DataTemplate(() =>
        {
            // The lookup runs each time the template builds a cell, so a converter added to
            // resources later reaches new cells.
            var severityConverter = FindSeverityToColorConverter();

            var badge = new RadBorder
            {
                Padding = new Thickness(8, 3),
                CornerRadius = new Thickness(4),
                BorderThickness = new Thickness(1),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 2)
            };
            // One converter serves background, border and text color, passed "bg", "border" or no
            // parameter.
            badge.SetBinding(VisualElement.BackgroundColorProperty, new Microsoft.Maui.Controls.Binding("[Calculated Severity]", converter: severityConverter, converterParameter: "bg"));
            badge.SetBinding(RadBorder.BorderColorProperty, new Microsoft.Maui.Controls.Binding("[Calculated Severity]", converter: severityConverter, converterParameter: "border"));

            var severityLabel = new Microsoft.Maui.Controls.Label
            {
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap
            };
            severityLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("[Calculated Severity]"));
            severityLabel.SetBinding(Microsoft.Maui.Controls.Label.TextColorProperty, new Microsoft.Maui.Controls.Binding("[Calculated Severity]", converter: severityConverter));

            badge.Content = severityLabel;
            return badge;
        });
    }

    private IValueConverter? FindSeverityToColorConverter()
    {
        const string converterKey = "SeverityToColorConverter";

        // Pane resources win over application resources, and a key holding a non-converter value
        // falls through to the next lookup.
        if (Resources is not null
            && Resources.TryGetValue(converterKey, out var localValue)
            && localValue is IValueConverter localConverter)
        {
            return localConverter;
        }

        if (Application.Current?.Resources is { } appResources
            && appResources.TryGetValue(converterKey, out var appValue)
            && appValue is IValueConverter appConverter)
        {
            return appConverter;
        }

        // With null, the color bindings still apply but run without a converter.
        return null;
    }
}
