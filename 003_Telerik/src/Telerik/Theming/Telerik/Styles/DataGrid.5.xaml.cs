/*
 * Declares a ResourceDictionary whose resources come from the referenced XAML file, compiled at
 * build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles;

[XamlFilePath("TelerikTheming\\Styles\\Telerik\\DataGrid.xaml")]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DataGrid : ResourceDictionary
{
    private sealed partial class et
    {
        /// <summary>
        /// Empty body, so construction sets no state.
        /// </summary>
        public et()
        {
        }
    }
}
