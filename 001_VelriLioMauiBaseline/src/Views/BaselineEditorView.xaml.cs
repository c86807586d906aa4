/*
 * Code-behind for a MAUI content view whose constructor only builds the layout declared in its
 * XAML.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Graphics;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    public BaselineEditorView(DataGrid grid)
    {
        // Generated from the paired XAML file; creates and wires the declared child elements.
        InitializeComponent();
    }
}
