/*
 * MAUI resource dictionary whose entries come from its paired XAML file.
 */
using Microsoft.Maui.Controls;

namespace NorleRia.Resources.Styles;

public partial class Pulsar : ResourceDictionary
{
	public Pulsar()
	{
		// Loads the XAML entries; without this call the dictionary stays empty.
		InitializeComponent();
	}
}
