/*
 * Declares the AIPrompt resource dictionary, linked to its XAML file and compiled at build time,
 * with a nested private style holder.
 */
namespace Telerik.Theming.Platform.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\AIPrompt.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class AIPrompt : Microsoft.Maui.Controls.ResourceDictionary
    {
		private sealed partial class StyleHolder {
			/// <summary>
			/// The parameterless constructor does nothing, so the holder can be created without any
			/// arguments.
			/// </summary>
			public StyleHolder() {}
		}
	}
}
