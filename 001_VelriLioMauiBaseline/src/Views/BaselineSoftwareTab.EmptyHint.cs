/*
 * Builds the dimmed hint label that says no software list is stored yet.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineSoftwareTab : ContentView
{
    /// <summary>
    /// Each call returns a new Label, typed as object, with padding on all sides.
    /// </summary>
    internal object LoadDataTemplate() => new Label
    {
        Text = "No software list stored. Store one from the host app (e.g. NESSviewer " +
               "Software List), or add rows manually.",
        Padding = new Thickness(12),
        Opacity = 0.6
    };
}
