using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;
namespace Telerik.Theming.Platform.Styles
{
    /// <summary>
    /// Compiled XAML resource dictionary; the class only registers Chat.xaml's styles and defines
    /// no members itself.
    /// </summary>
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary
    {

    }
}
