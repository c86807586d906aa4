/*
 * Partial ResourceDictionary class tied to a XAML resource file, whose markup the XamlCompilation
 * attribute has compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Telerik.Theming;

namespace Telerik.Theming.Platform.Styles {
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataGrid : ResourceDictionary {
        private sealed partial class mf {
            /// <summary>
            /// Empty constructor with no initialization.
            /// </summary>
            public mf() {
            }
        }
    }
}
