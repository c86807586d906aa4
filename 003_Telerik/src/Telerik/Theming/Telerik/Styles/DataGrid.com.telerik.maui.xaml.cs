using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles
{
    /// <summary>
    /// XAML ResourceDictionary for Telerik RadDataGrid styling in the NESS application.
    /// Uses Telerik theming.
    /// </summary>
    [XamlFilePath("TelerikTheming\\Styles\\Telerik\\DataGrid.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataGrid : ResourceDictionary
    {
    }
}
