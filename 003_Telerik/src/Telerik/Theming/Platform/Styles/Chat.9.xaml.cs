using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary
    {

    }
}
