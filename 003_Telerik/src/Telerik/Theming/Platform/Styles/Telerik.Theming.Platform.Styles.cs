/*
 * Declares Chat as a partial ResourceDictionary tied by its attributes to a XAML file whose markup
 * is compiled at build time, holding only an empty private nested Marker class.
 */
namespace Telerik.Theming.Platform.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        private sealed partial class Marker
        {
            public Marker()
            {
            }
        }
    }
}
