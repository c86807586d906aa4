using System.Runtime.CompilerServices;
using task_order;
using Telerik.Maui.Controls.Spreadsheet;
using Font = Microsoft.Maui.Font;

namespace VelriLio.Maui.EmassKit.Views;

/// <summary>
/// POA&amp;M Update tab wrapper — County, Lead IC, Tracking, and POAM workbook downloads/uploads,
/// mirroring the desktop frmSTIGMan POA&amp;M tab layout.
/// </summary>
public partial class PoamUpdateView : ContentView
{
    /// <summary>
    /// Starts false; every part of this partial class can read or set it.
    /// </summary>
    bool _wired;
}
