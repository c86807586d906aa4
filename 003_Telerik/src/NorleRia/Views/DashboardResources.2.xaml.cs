using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;

namespace NorleRia.Views;

public partial class DashboardResources : ResourceDictionary
{
    /// <summary>
    /// Loads every style and template up front so lookups by key or class succeed.
    /// </summary>
    public DashboardResources()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Styles are added by class, so only Borders that name "card", "kpi" or "panel" pick them up.
    /// </summary>
    private void InitializeComponent()
    {
        Add("ChipSeverity", new DataTemplate(new vo { root = this }.LoadDataTemplate));
        Add("ChipDodSeverity", new DataTemplate(new vp { root = this }.LoadDataTemplate));
        Add("ChipStigSeverity", new DataTemplate(new vq { root = this }.LoadDataTemplate));
        Add("CountVeryHigh", new DataTemplate(new vr { root = this }.LoadDataTemplate));
        Add("CountCritical", new DataTemplate(new vs { root = this }.LoadDataTemplate));
        Add("CountHigh", new DataTemplate(new vt { root = this }.LoadDataTemplate));
        Add("CountMedium", new DataTemplate(new vu { root = this }.LoadDataTemplate));
        Add("CountLow", new DataTemplate(new vv { root = this }.LoadDataTemplate));

        var cardStyle = new Style(typeof(Border)) { Class = "card" };
        cardStyle.Setters.Add(new Setter { Property = Border.PaddingProperty, Value = new Thickness(12) });
        cardStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(5) });
        cardStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 150d });
        cardStyle.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 0d });
        cardStyle.Setters.Add(new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = new CornerRadius(8) } });
        Add(cardStyle);

        var kpiStyle = new Style(typeof(Border)) { Class = "kpi" };
        kpiStyle.Setters.Add(new Setter { Property = Border.PaddingProperty, Value = new Thickness(12, 9) });
        kpiStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4) });
        kpiStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 132d });
        kpiStyle.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 1d });
        kpiStyle.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = new DynamicResource("RadBorderColor") });
        kpiStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("RadSurfaceColor") });
        kpiStyle.Setters.Add(new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = new CornerRadius(8) } });
        Add(kpiStyle);

        var panelStyle = new Style(typeof(Border)) { Class = "panel" };
        panelStyle.Setters.Add(new Setter { Property = Border.PaddingProperty, Value = new Thickness(14) });
        panelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4) });
        panelStyle.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 1d });
        panelStyle.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = new DynamicResource("RadBorderColor") });
        panelStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("RadSurfaceColor") });
        panelStyle.Setters.Add(new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = new CornerRadius(10) } });
        Add(panelStyle);

        Add("SeverityLegendItem", new DataTemplate(new vw { root = this }.LoadDataTemplate));
        Add("AgingRowTemplate", new DataTemplate(new vx { root = this }.LoadDataTemplate));
        Add("EpssRowTemplate", new DataTemplate(new vy { root = this }.LoadDataTemplate));
        Add("RemediationSeverityTemplate", new DataTemplate(new vz { root = this }.LoadDataTemplate));
        Add("MonthFlowTemplate", new DataTemplate(new wa { root = this }.LoadDataTemplate));
        Add("TopFindingTemplate", new DataTemplate(new wb { root = this }.LoadDataTemplate));
        Add("TopHostTemplate", new DataTemplate(new wc { root = this }.LoadDataTemplate));
        Add("ScanInfoFieldTemplate", new DataTemplate(new wd { root = this }.LoadDataTemplate));
        Add("ScanPluginCardTemplate", new DataTemplate(new we { root = this }.LoadDataTemplate));
    }
}
