using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using VelriLio.Maui.Baseline.ViewModels;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView :ContentView
{
}
