namespace Telerik.Theming.Telerik.Styles;
/// <summary>
/// Defines resources (styles and templates) for data grid.
/// </summary>
[global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary
{
		/// <summary>
		/// Builds this dictionary's styles and templates from the compiled XAML, so it must run
		/// before the dictionary is merged or used.
		/// </summary>
		public DataGrid() { InitializeComponent(); }
}
