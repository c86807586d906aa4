using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;

namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath(@"TelerikTheming\Styles\Platform\DataGrid.xaml")]
    public partial class DataGrid : Microsoft.Maui.Controls.ResourceDictionary
    {
    }
}
