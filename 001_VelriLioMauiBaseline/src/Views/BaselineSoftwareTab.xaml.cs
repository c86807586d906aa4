using Microsoft.Maui.Controls.Xaml;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.DataGridKit.Behaviors;
using VelriLio.Maui.DataGridKit.Selection;
using VelriLio.Maui.DataGridKit.Toolbar;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

/// <summary>
/// Software tab content of the baseline editor.
/// </summary>
public partial class BaselineSoftwareTab : ContentView
{
}
