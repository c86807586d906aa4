/*
 * Adds a private nested Marker class, with an empty public constructor, to the partial DataGrid
 * resource dictionary built from compiled XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Telerik\\DataGrid.xaml")]
    public partial class DataGrid : ResourceDictionary
    {
        private sealed partial class Marker
        {
            public Marker()
            {
            }
        }
    }
}
