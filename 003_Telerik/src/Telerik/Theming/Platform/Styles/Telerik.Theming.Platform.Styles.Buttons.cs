using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles {
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Buttons : global::Microsoft.Maui.Controls.ResourceDictionary {
    }
}
