/*
 * Declares part of a resource dictionary whose XAML is compiled at build time and linked to its
 * XAML file path.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\PromptInput.xaml")]
    public partial class PromptInput : ResourceDictionary
    {
        private sealed partial class Helper
        {
            /// <summary>
            /// The constructor is empty, so creating a Helper does no setup.
            /// </summary>
            public Helper()
            {
            }
        }
    }
}
