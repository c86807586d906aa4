/*
 * A resource dictionary compiled from XAML; constructing it loads the resources declared in its
 * markup.
 */
namespace Telerik.Theming.Telerik.Styles
{
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class SegmentedControl : global::Microsoft.Maui.Controls.ResourceDictionary
	{
		public SegmentedControl()
		{
			// Without this call the dictionary holds no resources.
			InitializeComponent();
		}
	}
}
