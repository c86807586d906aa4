/*
 * Supplies one more part of the partial Scheduler resource dictionary, naming Scheduler.xaml as
 * its source and compiling it, with a memberless private nested class.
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
