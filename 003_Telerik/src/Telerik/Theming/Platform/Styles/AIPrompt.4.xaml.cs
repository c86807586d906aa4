using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using static Microsoft.Maui.Controls.Xaml.XamlCompilationOptions;

namespace Telerik.Theming.Platform.Styles {
    /// <summary>
    /// Compiles the markup at build time, so style errors surface when building, not at runtime.
    /// </summary>
    [XamlCompilation(Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\AIPrompt.xaml")]
    public partial class AIPrompt : ResourceDictionary {

    }
}
