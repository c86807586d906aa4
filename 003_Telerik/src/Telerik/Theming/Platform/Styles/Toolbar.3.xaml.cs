using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\Toolbar.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Toolbar : ResourceDictionary
    {
        private sealed partial class rw
        {
        }
    }
}
