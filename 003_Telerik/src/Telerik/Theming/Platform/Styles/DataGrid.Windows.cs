namespace Telerik.Theming.Platform.Styles;

[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary {}
