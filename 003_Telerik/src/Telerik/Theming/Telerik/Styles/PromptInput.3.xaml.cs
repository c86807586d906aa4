/*
 * Declares a resource dictionary whose XAML is compiled ahead of time, and nests an empty private
 * sealed class with a parameterless constructor.
 */
namespace Telerik.Theming.Telerik.Styles {

    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [Microsoft.Maui.Controls.Xaml.XamlFilePath("TelerikTheming\\Styles\\Telerik\\PromptInput.xaml")]
    public partial class PromptInput : global::Microsoft.Maui.Controls.ResourceDictionary {
        private sealed partial class fi {

            /// <summary>
            /// Takes no arguments and runs no statements of its own.
            /// </summary>
            public fi() {
            }
        }
    }
}
