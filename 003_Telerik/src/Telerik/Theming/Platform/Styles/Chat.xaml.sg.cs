/*
 * Declares the Chat resource dictionary class for .NET MAUI, tied by attribute to its XAML path,
 * with that XAML compiled at build time instead of parsed at run time.
 */
namespace Telerik.Theming.Platform.Styles{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute(@"TelerikTheming\Styles\Platform\Chat.xaml")]
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary{
        /// <summary>
        /// Private, so only Chat can reach it; it holds nothing but the nested entry type.
        /// </summary>
        private sealed class StyleScope{
            internal sealed class StyleEntry{
                /// <summary>
                /// Takes no arguments and sets nothing, so each instance carries no state.
                /// </summary>
                public StyleEntry(){
                    }
                }
            }
        }
}
