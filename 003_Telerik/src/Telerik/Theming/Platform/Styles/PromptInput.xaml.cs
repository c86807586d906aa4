using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles {
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\PromptInput.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptInput : ResourceDictionary {
    }
}
