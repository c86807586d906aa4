using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles
{
	[XamlFilePath(@"TelerikTheming\Styles\Telerik\AIPrompt.xaml")]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AIPrompt : Microsoft.Maui.Controls.ResourceDictionary
	{
	}
}
