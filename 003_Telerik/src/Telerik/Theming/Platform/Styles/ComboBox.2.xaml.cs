using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComboBox : ResourceDictionary
    {
    }
}
