/*
 * Declares the AIPrompt resource dictionary, whose XAML is compiled, with a nested private helper
 * class.
 */
namespace Telerik.Theming.Platform.Styles
{
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\AIPrompt.xaml")]
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class AIPrompt : global::Microsoft.Maui.Controls.ResourceDictionary
	{
		private sealed partial class PromptHelper
		{
			/// <summary>
			/// The constructor sets up nothing, so creating a helper has no side effects.
			/// </summary>
			public PromptHelper()
			{
			}
		}
	}
}
