/*
 * A XAML-compiled resource dictionary whose constructor loads its markup resources.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Scheduler : ResourceDictionary
{
	public Scheduler()
	{
		// Without this call the dictionary holds none of its XAML-declared resources.
		InitializeComponent();
	}
}
