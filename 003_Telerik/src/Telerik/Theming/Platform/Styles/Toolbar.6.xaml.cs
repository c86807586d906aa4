/*
 * Partial resource dictionary tied to the XAML file in its attribute, which the build compiles
 * instead of parsing it when the app runs.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;


namespace Telerik.Theming.Platform.Styles;

[XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
[global::Microsoft.Maui.Controls.Xaml.XamlFilePath("TelerikTheming\\Styles\\Platform\\Toolbar.xaml")]
public partial class Toolbar : ResourceDictionary
{
	private sealed partial class sd
	{
		/// <summary>
		/// Does nothing, since the nested class has no state to set up.
		/// </summary>
		public sd()
		{
		}
	}
}
