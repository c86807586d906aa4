/*
 * Builds, in code, the row layout for a dashboard host template: each row shows a host's rank, its
 * name and detail, and its critical and high counts, all bound by property name to a TopHost item.
 * The constructor loads the XAML-declared resources and then gives the template a factory that
 * creates a new grid for every row.
 */
using NESSviewer.Core.Models;
using NorleRia.Helpers;

namespace NorleRia.Views
{
    public partial class DashboardResources : ResourceDictionary
    {
        public DashboardResources()
        {
            // Must run before the template is touched, since it creates the named resources
            // declared in the XAML.
            InitializeComponent();
            HostDataTemplate.LoadTemplate = () =>
            {
                // A fixed 24-unit rank column, a star column that takes the remaining width, and
                // an auto column sized to fit the counts.
                var grid = new Grid { ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(24)), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)), ColumnSpacing = 8, Padding = new Thickness(0, 5) };
                var lblRank = new Label();
                Grid.SetColumn(lblRank, 0);
                lblRank.SetBinding(Label.TextProperty, new Binding(nameof(TopHost.Rank)));
                // Dynamic resource lookups let the colors follow theme changes at run time.
                lblRank.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
                lblRank.FontSize = 12; lblRank.FontAttributes = FontAttributes.Bold; lblRank.VerticalOptions = LayoutOptions.Center;

                var stackInfo = new VerticalStackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(stackInfo, 1);
                var lblHost = new Label();
                lblHost.SetBinding(Label.TextProperty, new Binding(nameof(TopHost.Host)));
                lblHost.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
                // Tail truncation keeps a long host name inside the star column instead of
                // crowding the counts.
                lblHost.FontSize = 12; lblHost.LineBreakMode = LineBreakMode.TailTruncation;
                var lblDetail = new Label();
                lblDetail.SetBinding(Label.TextProperty, new Binding(nameof(TopHost.Detail)));
                lblDetail.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
                lblDetail.FontSize = 10; lblDetail.LineBreakMode = LineBreakMode.TailTruncation;
                stackInfo.Children.Add(lblHost); stackInfo.Children.Add(lblDetail);

                var stackCounts = new HorizontalStackLayout { Spacing = 6, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(stackCounts, 2);
                var lblCriticalVal = new Label();
                // A Critical value of 3 shows as "3 C"; the High label below follows the same
                // pattern with "H".
                lblCriticalVal.SetBinding(Label.TextProperty, new Binding(nameof(TopHost.Critical), stringFormat: "{0} C"));
                lblCriticalVal.SetDynamicResource(Label.TextColorProperty, "Severity_Critical_TextColor");
                lblCriticalVal.FontSize = 12; lblCriticalVal.FontAttributes = FontAttributes.Bold;
                var lblHighVal = new Label();
                lblHighVal.SetBinding(Label.TextProperty, new Binding(nameof(TopHost.High), stringFormat: "{0} H"));
                lblHighVal.SetDynamicResource(Label.TextColorProperty, "Severity_CAT_I_TextColor");
                lblHighVal.FontSize = 12; lblHighVal.FontAttributes = FontAttributes.Bold;
                stackCounts.Children.Add(lblCriticalVal); stackCounts.Children.Add(lblHighVal);

                // Each child's column is set through Grid.SetColumn, so the order they are added
                // in does not change where they appear.
                grid.Children.Add(lblRank); grid.Children.Add(stackInfo); grid.Children.Add(stackCounts);
                return grid;
            };
        }
    }
}
