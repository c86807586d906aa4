using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    /// <summary>
    /// Styles come from the compiled XAML file; this class adds no members.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    public partial class Chat : ResourceDictionary
    {
    }
}
