/*
 * Extends the partial BaselineEditorView with a private nested class cb, which holds a sealed
 * class cd whose public parameterless constructor does no work.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.DataGridKit.Services;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    private sealed class cb
    {
        internal sealed class cd
        {
            public cd()
            {
            }
        }
    }
}
