using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Telerik.Maui.Controls.Compatibility;
using Telerik.Maui.Controls.Compatibility.Primitives;

namespace Telerik.Theming.Telerik.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Telerik\\DataGrid.xaml")]
    public partial class DataGrid : ResourceDictionary
    {
    }
}
