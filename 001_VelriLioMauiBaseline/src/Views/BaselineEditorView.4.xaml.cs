using Microsoft.Maui.Storage;
using VelriLio.Library.ServerRules.CKL;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.Baseline.Views.Edit;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    private sealed partial class ci { }
}
