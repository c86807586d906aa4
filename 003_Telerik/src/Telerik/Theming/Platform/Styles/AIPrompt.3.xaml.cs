/*
 * Declares the code side of a MAUI resource dictionary whose XAML is compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\AIPrompt.xaml")]
    public partial class AIPrompt : ResourceDictionary {
        private sealed partial class he {
            /// <summary>
            /// Takes no arguments and does no work.
            /// </summary>
            public he() {
            }
        }
    }
}
