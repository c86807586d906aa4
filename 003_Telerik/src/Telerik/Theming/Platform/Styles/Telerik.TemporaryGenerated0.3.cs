/*
 * Adds another part of the partial Scheduler resource dictionary, bound to Scheduler.xaml and
 * built with compiled XAML, plus an empty sealed private nested class.
 */
namespace Telerik.Theming.Platform.Styles
{
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Scheduler.xaml")]
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class Scheduler : global::Microsoft.Maui.Controls.ResourceDictionary
	{
		private sealed class ps {}
	}
}
