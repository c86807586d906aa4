/*
 * Declares a private, sealed state class nested inside the editor view, with an empty public
 * constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    private sealed partial class CapturedState
    {
        public CapturedState()
        {
        }
    }
}
