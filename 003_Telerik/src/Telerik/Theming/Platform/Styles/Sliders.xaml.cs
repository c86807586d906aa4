/*
 * Declares the code-behind half of a MAUI resource dictionary whose slider styles come from a XAML
 * file that is compiled at build time.
 */
namespace Telerik.Theming.Platform.Styles;

using Microsoft.Maui.Controls;
using Telerik.Licensing;

[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
[Microsoft.Maui.Controls.Xaml.XamlFilePath("TelerikTheming\\Styles\\Platform\\Sliders.xaml")]
public partial class Sliders : Microsoft.Maui.Controls.ResourceDictionary
{
	private sealed class ResourceHolder
	{
		public ResourceHolder()
		{
		}
	}
}
