using Microsoft.Maui.Controls;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    private sealed partial class EditorScope
    {
        internal sealed partial class ScopeEntry
        {
        }
    }
}
