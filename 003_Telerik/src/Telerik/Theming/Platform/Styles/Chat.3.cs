/*
 * Declares the code-behind half of a .NET MAUI resource dictionary, whose XAML is compiled at
 * build time, containing only a private nested helper class.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    public partial class Chat : ResourceDictionary
    {
        private sealed partial class NestedHelper
        {
            public NestedHelper()
            {
            }
        }
    }
}
