/*
 * Code-behind for a MAUI resource dictionary defined in XAML.
 */
using Microsoft.Maui.Controls;

namespace NorleRia.Resources.Styles;

public partial class StarFleet : ResourceDictionary
{
	public StarFleet()
	{
		// Loads the paired XAML entries into this dictionary.
		InitializeComponent();
	}
}
