/*
 * Declares the code side of a partial .NET MAUI resource dictionary, with attributes that have its
 * XAML compiled at build time and name the XAML file it pairs with.
 */
namespace Telerik.Theming.Platform.Styles {
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary {
        private sealed partial class it {
            public it() {
            }
        }
    }
}
