/*
 * MAUI resource dictionary whose constructor fills itself from its paired XAML markup.
 */
using NorleRia.Resources.Styles;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
namespace NorleRia.Resources.Styles;

public partial class Helios : global::Microsoft.Maui.Controls.ResourceDictionary
{
	public Helios()
	{
		// Loads the XAML-defined entries; without it the dictionary stays empty.
		InitializeComponent();
	}
}
