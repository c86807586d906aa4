/*
 * Resource dictionary, compiled from XAML, that merges a caller-supplied dictionary and then loads
 * its own resources.
 */
namespace Telerik.Theming.Platform.Styles;


[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class AIPrompt : global::Microsoft.Maui.Controls.ResourceDictionary
{
	public AIPrompt(global::Microsoft.Maui.Controls.ResourceDictionary editor)
	{
		// The editor dictionary is merged before InitializeComponent, so its entries are already
		// available while this dictionary's XAML loads.
		MergedDictionaries.Add(editor);
		InitializeComponent();
	}
}
