/*
 * Builds a XAML-compiled resource dictionary that first merges the supplied input-view dictionary,
 * then loads its own XAML resources.
 */
namespace Telerik.Theming.Telerik.Styles {
	[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class Editor : Microsoft.Maui.Controls.ResourceDictionary {
		public Editor(Microsoft.Maui.Controls.ResourceDictionary inputView) {
			this.MergedDictionaries.Add(inputView);
			InitializeComponent();
		}
	}
}
