/*
 * Declares a resource dictionary whose XAML, taken from the attributed Chat.xaml path, is compiled
 * at build time, and nests a private sealed class.
 */
namespace Telerik.Theming.Platform.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePath(@"TelerikTheming\Styles\Platform\Chat.xaml")]
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        private sealed partial class @ke
        {
            /// <summary>
            /// Takes no arguments and runs no statements of its own.
            /// </summary>
            public @ke()
            {
            }

        }
    }
}
