using Microsoft.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Views;

public partial class TrExportView : ContentView
{
}
