using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\AIPrompt.xaml")]
    public partial class AIPrompt : Microsoft.Maui.Controls.ResourceDictionary
    {
    }
}
