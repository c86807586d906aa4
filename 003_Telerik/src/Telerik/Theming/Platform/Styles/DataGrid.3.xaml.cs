using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Layouts;
using Telerik.Themes.Compatibility;

namespace Telerik.Theming.Platform.Styles
{
	/// <summary>
	/// The path ties this class to DataGrid.xaml, whose compiled markup supplies the dictionary's
	/// styles; the class body stays empty.
	/// </summary>
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary
	{
	}
} // Telerik.Theming.Platform.Styles
