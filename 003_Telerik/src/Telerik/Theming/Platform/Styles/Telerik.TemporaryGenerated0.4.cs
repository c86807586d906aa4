/*
 * Contributes a further part to the partial Scheduler resource dictionary, pointing at
 * Scheduler.xaml with compiled XAML, and nests an empty private sealed class.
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
