/*
 * Declares a MAUI resource dictionary whose XAML markup is compiled at build time, with a nested
 * private sealed class that has an empty constructor.
 */
namespace Telerik.Theming.Platform.Styles {
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary {
        
        private sealed partial class jf {
            
            /// <summary>
            /// Takes no arguments and sets no state, so creating a jf instance runs no logic.
            /// </summary>
            public jf() {
            }
        }
    }
}
