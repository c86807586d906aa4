/*
 * Builds a compiled XAML chat style dictionary by merging three caller-supplied dictionaries, then
 * loading its own resources.
 */
namespace Telerik.Theming.Telerik.Styles
{
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary
	{
		public Chat(
			global::Microsoft.Maui.Controls.ResourceDictionary buttons,
			global::Microsoft.Maui.Controls.ResourceDictionary collectionView,
			global::Microsoft.Maui.Controls.ResourceDictionary promptInput)
		{
			MergedDictionaries.Add(buttons);
			MergedDictionaries.Add(collectionView);
			MergedDictionaries.Add(promptInput);
			// Merging comes first so lookups made while the XAML loads can reach keys from the
			// merged dictionaries.
			InitializeComponent();
		}
	}
}
