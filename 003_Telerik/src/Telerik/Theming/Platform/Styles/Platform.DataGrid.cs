/*
 * Declares a MAUI resource dictionary whose XAML markup, found through the file-path attribute, is
 * compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;
using System.Runtime.CompilerServices;

namespace Telerik.Theming.Platform.Styles;
[XamlCompilation(XamlCompilationOptions.Compile)]
[XamlFilePath("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary
{
    private sealed partial class mg
    {

        /// <summary>
        /// The constructor is empty, so creating an instance runs no code and sets no state.
        /// </summary>
        public mg()
        {
        }
    }
}
