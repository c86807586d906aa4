/*
 * Declares the Sliders resource dictionary, whose XAML is compiled at build time, with a nested
 * sealed class.
 */
namespace Telerik.Theming.Platform.Styles;

[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class Sliders : global::Microsoft.Maui.Controls.ResourceDictionary {
    
    private sealed partial class qw {
        /// <summary>
        /// Empty constructor that sets no state.
        /// </summary>
        public qw() {
        }
    }
}
