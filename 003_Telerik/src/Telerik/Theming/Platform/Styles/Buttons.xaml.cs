/*
 * Declares a partial MAUI ResourceDictionary whose XAML, at the path given in its attribute, is
 * compiled rather than parsed at run time; warnings stay off here.
 */
#pragma warning disable
namespace Telerik.Theming.Platform.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Buttons.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Buttons : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        private sealed partial class ii
        {
            /// <summary>
            /// Takes no arguments and runs no code.
            /// </summary>
            public ii()
            {
            }
        }
    }
}
