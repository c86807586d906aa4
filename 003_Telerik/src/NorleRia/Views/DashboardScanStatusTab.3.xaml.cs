#if WINDOWS
using NorleRia.ViewModels;
using Telerik.Core;
using Telerik.UI.Xaml.Controls.Data;

namespace NorleRia.Views;

public partial class DashboardScanStatusTab : ContentView
{
    // Tracks the currently active flyout popup so only one stays open at a time
    private RadPopup? _activeFlyout;

    public DashboardScanStatusTab()
    {
        InitializeComponent();
    }

    // Clears the tracked flyout when a popup closes
    private void OnPopupClosing(
        Telerik.Core.RadPopup   sender,
        Telerik.Core.PopupClosingEventArgs e)
    {
        // Allow close without animation — just untrack it
        _activeFlyout = null;
    }


    private async void OnEditPortNotesClicked(object sender, EventArgs e)
    {
        if (sender is not Button { CommandParameter: ScanPortResult row })
            return;

        // Find MainPage so we can use its _popupService instance
        var mainPage = Microsoft.Maui.Controls.Application.Current?.Windows
            .Select(w => w.Page)
            .OfType<MainPage>()
            .FirstOrDefault();
        if (mainPage == null) return;

        // Look up live entity from ScanStepViewModel — row is the live object
        var portEntity = row; // already the live entity from the grid

        var entries = new Dictionary<int, string>();

        var popup = new DetailPopup
        {
            Title = $"Add Port {row.RowNumber} Notes",
            TitleRowHeight = "32",
            StandardButtons = DialogButtons.None,   // hide built-in OK/Cancel entirely
            WindowStartupLocation = WindowStartupLocation.CenterParent,
            HeaderRowHeight = "Auto",
            FooterRowHeight = "Auto",
            ContentRowHeight = "300",
            WidthRequest = 925,
            Content = new NotesPopup(
                row,
                mainPage,
                entries,
                onSave: _ =>
                {
                    if (!string.IsNullOrEmpty(portEntity.Notes))
                    {
                        portEntity.Notes = portEntity.Notes.Trim();
                    }

                    UpdateRowVisual(portEntity);
                }),
            HorizontalAlignment = Microsoft.Maui.Primitives.LayoutAlignment.Center,
            VerticalAlignment = Microsoft.Maui.Primitives.LayoutAlignment.Center,
        };

        mainPage._popupService.Show(popup);
    }

    // Called from NotesPopup OnSaveClicked — row is already the live entity from the grid,
    // so mutating Notes directly is the correct binding target.
    public void UpdateRowVisual(ScanPortResult portEntity)
    {
        // Find the row's data and force the grid to refresh that row
        var dataContext = PortsGrid.DataContext as ScanStepViewModel;
        if (dataContext?.ScanPortFiltered == null) return;

        for (int i = 0; i < dataContext.ScanPortFiltered.Count; i++)
        {
            if (!ReferenceEquals(dataContext.ScanPortFiltered[i], portEntity)) continue;

            // Raise CollectionChanged so MAUI re-binds the affected row
            dataContext.ScanPortFiltered.NotifyCollectionChanged(
                System.Collections.Specialized.NotifyCollectionChangedAction.Replace,
                portEntity, portEntity, i);
            break;
        }
    }

    public void ViewSource()
    {
        // MAUI hit-test doesn't reach cells inside a Telerik Heavy DataGrid DataTemplate.
        // Subscribing to RadDataGrid.Tap directly gives reliable access to the row item.
        PortsGrid.Tap += (s, e) =>
        {
            if (e.OriginalSource is not Microsoft.UI.Xaml.DependencyObject element) return;
            var current = element;
            while (current != null)
            {
                if (current is Microsoft.UI.Xaml.FrameworkElement { DataContext: ScanPortResult port })
                {
                    var columnLabel = e.Column switch
                    {
                        0 => null, // expander toggle — do not show
                        1 => "Port",
                        2 => "Protocol",
                        3 => "Severity",
                        4 => "Notes",
                        5 => "XML",
                        8 => "NST",
                        _ => string.Empty
                    };
                    if (columnLabel == null) return;

                    var popup = new DetailPopup
                    {
                        Title = "Port Details",
                        TitleRowHeight = "32",
                        StandardButtons = DialogButtons.OK,
                        WindowStartupLocation = WindowStartupLocation.CenterParent,
                        HeaderRowHeight = "Auto",
                        FooterRowHeight = "Auto",
                        ContentRowHeight = "600",
                        WidthRequest = 925,
                        Content = new PortDetailPopup(port, columnLabel),
                        HorizontalAlignment = Microsoft.Maui.Primitives.LayoutAlignment.Center,
                        VerticalAlignment = Microsoft.Maui.Primitives.LayoutAlignment.Center,
                    };

                    // Find MainPage so we can use its _popupService instance
                    var mainPage = Microsoft.Maui.Controls.Application.Current?.Windows
                        .Select(w => w.Page)
                        .OfType<MainPage>()
                        .FirstOrDefault();
                    mainPage?._popupService.Show(popup);
                    return;
                }
                current = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(current);
            }
        };
    }
}

#else
using Microsoft.Maui.Layouts;
// Other third-party library dependencies
using Telerik.Core;

namespace NorleRia.Views;

public partial class DashboardScanStatusTab : ContentView
{
    public DashboardScanStatusTab()
    {
        InitializeComponent();
    }

    public void ViewSource() { }
}

#endif
