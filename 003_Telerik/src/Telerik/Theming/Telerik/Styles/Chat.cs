using Microsoft.Maui.Controls.Xaml;
namespace Telerik.Theming.Telerik.Styles;
[global ::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Telerik\\Chat.xaml")]
[global ::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary
{
	private sealed partial class dd
	{
	}
}
