/*
 * Declares one part of the partial Scheduler resource dictionary, ties it to Scheduler.xaml, has
 * MAUI compile that XAML at build time, and nests an empty private class.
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
