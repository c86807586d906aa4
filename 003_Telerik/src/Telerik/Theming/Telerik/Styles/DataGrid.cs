using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles
{
    /// <summary>
    /// TelerikTheming.Styles.Telerik.DataGrid.xaml
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Telerik\\DataGrid.xaml")]
    public partial class DataGrid : ResourceDictionary
    {
    }
}
