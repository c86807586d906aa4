/*
 * Declares a ResourceDictionary subclass whose XAML is compiled at build time through the
 * XamlCompilation attribute, and nests a private sealed class inside it.
 */
using Microsoft.UI.Content;
using Microsoft.UI.Xaml;
using Telerik.Maui.Themes;
using XamlControls = Microsoft.UI.Xaml.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
	/// <summary>
	/// Platform specifics for the <see cref="Telerik.Maui.Controls.DataGrid.DataGridView" /> control
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DataGrid : Microsoft.Maui.Controls.ResourceDictionary
	{
		private sealed partial class me
		{
			/// <summary>
			/// The constructor takes no arguments and has an empty body.
			/// </summary>
			public me()
			{
			}
		}
	}
}
