/*
 * Resource dictionary for the platform DataGrid theme, filled from its XAML markup when
 * constructed.
 */
namespace Telerik.Theming.Platform.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public DataGrid()
        {
            // Loads the markup tied to this type into this instance; without this call the
            // dictionary stays empty.
            global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(this, typeof(global::Telerik.Theming.Platform.Styles.DataGrid));
        }
    }
}
