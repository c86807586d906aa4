using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles;

/// <summary>
/// Compiled XAML rather than runtime parsing, so these grid styles load faster.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DataGrid : ResourceDictionary
{
}
