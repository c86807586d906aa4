using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{	
	[XamlFilePath("TelerikTheming\\Styles\\Platform\\RichTextEditor.xaml")]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RichTextEditor: ResourceDictionary
	{
	}
}
