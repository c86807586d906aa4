/*
 * Backs a .NET MAUI content view whose layout is declared in paired XAML markup, which the
 * constructor builds.
 */
using VelbeBex.Maui.Baseline.Infrastructure;
using VelbeBex.Maui.Baseline.Models;
using VelbeBex.Maui.Baseline.Services;
using VelbeBex.Maui.Baseline.ViewModels;
using VelbeBex.Maui.DataGridKit.Enums;
using VelbeBex.Maui.DataGridKit.Metadata.Implementations;
using VelbeBex.Maui.DataGridKit.Model;
using VelbeBex.Maui.DataGridKit.ViewModels.Implementations;
using Telerik.Maui.Controls.DataGrid;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;

namespace VelbeBex.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    public BaselineEditorView()
    {
        // Creates the XAML-declared controls and assigns any named fields, so code that touches
        // those elements must run after this call.
        InitializeComponent();
    }
}
