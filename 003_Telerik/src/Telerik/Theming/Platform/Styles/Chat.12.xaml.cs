using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    /// <summary>
    /// Compiled XAML supplies this dictionary's resources, so the class body stays empty.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\Chat.xaml")]

    public partial class Chat : ResourceDictionary
    {
    }
}
