using Microsoft.Maui.Controls;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    private sealed class EditorScope
    {
        internal sealed class ScopeEntry
        {
        }
    }
}
