using Microsoft.Maui.Controls.Xaml; // Required for XAML parsing attributes

namespace NorleRia.Resources.Styles;

public partial class HighContrastDark : Microsoft.Maui.Controls.ResourceDictionary
{
	public HighContrastDark()
	{
		// Loads the XAML colour keys; without it, the dictionary stays empty.
		InitializeComponent();
	}
}
