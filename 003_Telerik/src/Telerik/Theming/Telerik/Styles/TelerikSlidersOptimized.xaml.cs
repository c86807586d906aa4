/*
 * Defines a compiled XAML resource dictionary whose constructor loads its markup-declared
 * resources.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles;

[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class Sliders : global::Microsoft.Maui.Controls.ResourceDictionary
{
    public Sliders()
    {
        // Without this call, the dictionary contains none of the XAML-declared entries.
        InitializeComponent();
    }
}
