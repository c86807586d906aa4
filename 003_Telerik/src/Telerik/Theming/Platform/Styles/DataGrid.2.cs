/*
 * Declares the DataGrid resource dictionary as a partial class whose XAML is compiled, and nests a
 * private ResourceScope class inside it.
 */
namespace Telerik.Theming.Platform.Styles {

[global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
[global::Microsoft.Maui.Controls.Xaml.XamlFilePath("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary {
  
  private sealed partial class ResourceScope
  {
    
    /// <summary>
    /// The constructor is empty, so creating a ResourceScope sets up no state of its own.
    /// </summary>
    public ResourceScope() {}
  }
}
}
