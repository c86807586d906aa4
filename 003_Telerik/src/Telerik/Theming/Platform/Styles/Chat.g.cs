namespace Telerik.Theming.Platform.Styles {
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;
    
    
    [Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary {
        
        private sealed partial class ChatStyleScope {
        }
    }
}
