using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
[XamlFilePath("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
public partial class DataGrid : ResourceDictionary
{
}
