namespace Telerik.Theming.Platform.Styles;

[Microsoft.Maui.Controls.Xaml.XamlFilePath("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class DataGrid : Microsoft.Maui.Controls.ResourceDictionary {
}
