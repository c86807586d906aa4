/*
 * A ResourceDictionary whose other partial half comes from the linked XAML file, which is compiled
 * at build time instead of parsed at run time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\DataPager.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataPager : ResourceDictionary
    {
        private sealed partial class StyleMarker
        {
            /// <summary>
            /// The constructor body is empty, so creating a StyleMarker runs no setup of its own.
            /// </summary>
            public StyleMarker()
            {
            }
        }
    }
}
