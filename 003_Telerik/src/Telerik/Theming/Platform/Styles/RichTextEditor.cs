/*
 * Code half of a build-time-compiled XAML resource dictionary; its entries are defined in the XAML
 * file named in its attribute.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("TelerikTheming\\Styles\\Platform\\RichTextEditor.xaml")]
	public partial class RichTextEditor : global::Microsoft.Maui.Controls.ResourceDictionary
	{
		private sealed class Marker
		{
			public Marker()
			{
			}
		}
	}
}
