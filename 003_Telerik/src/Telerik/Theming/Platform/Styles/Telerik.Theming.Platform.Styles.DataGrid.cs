/*
 * A MAUI resource dictionary whose entries come from its XAML file, compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;

namespace Telerik.Theming.Platform.Styles {
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePath("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
	public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary {
		public DataGrid() {
			// Fills the dictionary from the XAML; without this call it holds no resources.
			this.InitializeComponent();
		}
		private sealed partial class LazyResources {
			public LazyResources() {}
		}
	}
}
