/*
 * Declares a MAUI content view with two nested partial classes; the innermost, ScopeEntry, gets a
 * public parameterless constructor.
 */
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.DataGridKit.Models;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    private sealed partial class EditorScope
    {
        internal sealed partial class ScopeEntry
        {
            /// <summary>
            /// The explicit base() call only chains to the base parameterless constructor; nothing
            /// else runs here.
            /// </summary>
            public ScopeEntry() : base() { }
        }
    }
}
