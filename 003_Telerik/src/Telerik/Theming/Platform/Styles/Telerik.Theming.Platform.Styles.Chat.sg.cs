using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.Runtime.CompilerServices;


namespace Telerik.Theming.Platform.Styles {
    /// <summary>
    /// Chat
    /// </summary>
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary {
    }
}
