/*
 * Declares a MAUI resource dictionary whose XAML file is compiled at build time, with a nested
 * private class lk.
 */
namespace Telerik.Theming.Platform.Styles;
[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary
{
    private sealed partial class lk
    {
        /// <summary>
        /// Empty constructor, so creating an lk runs no setup.
        /// </summary>
        public lk() { }
    }
}
