using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Path = Microsoft.Maui.Controls.Shapes.Path;
namespace Telerik.Theming.Platform.Styles {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("TelerikTheming\\Styles\\Platform\\Toolbar.xaml")]
	public partial class Toolbar : global::Microsoft.Maui.Controls.ResourceDictionary {
	}
}
