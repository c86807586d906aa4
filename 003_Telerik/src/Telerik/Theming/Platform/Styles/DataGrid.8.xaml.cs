/*
 * Resource dictionary whose XAML markup is compiled at build time and loaded on construction.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataGrid : ResourceDictionary
    {
        public DataGrid()
        {
            // Skipping this call leaves the dictionary without its XAML-declared resources.
            InitializeComponent();
        }
    }
}
