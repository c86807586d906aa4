/*
 * Defines a MAUI resource dictionary whose entries come from the build-time-compiled XAML file
 * named in its attribute.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\Pickers.xaml")]
    [XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class Pickers : ResourceDictionary 
	{
		public Pickers()
		{
			// Adds the XAML-declared resources to this dictionary when it is constructed.
			InitializeComponent ();
		}
	}
}
