using VelriLio.Core.Models;
using VelriLio.Core.Services;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.EmassKit.Controls.DataGrids;
using VelriLio.Maui.EmassKit.Helpers;
using VelriLio.Maui.EmassKit.IO;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;
using VelriLio.Maui.EmassKit.ViewModels.Documents.PivotTable;
using VelriLio.Maui.DataGridKit.Services.Selection;
using VelriLio.Maui.DataGridKit.ViewModels;

#if WINDOWS || MACCATALYST || ANDROID
using Telerik.Windows.Documents.Spreadsheet.Export;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.Model.PivotTables;
using Telerik.Windows.Documents.Spreadsheet.PropertySystem;
#endif

namespace VelriLio.Maui.EmassKit.Views;

/// <summary>
/// Code-behind for PoamUpdateView.
/// </summary>
public partial class PoamUpdateView : ContentView
{
    private TrExportViewModel ViewModel => (TrExportViewModel)BindingContext;
}
