using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles {
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\Pickers.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pickers : global::Microsoft.Maui.Controls.ResourceDictionary {
    }
}
