/*
 * Code-behind that fills a MAUI resource dictionary from its paired XAML.
 */
using Microsoft.Maui.Controls;

namespace NorleRia.Resources.Styles;

public partial class Nebula : ResourceDictionary
{
	public Nebula()
	{
		// Without this call, the dictionary stays empty.
		InitializeComponent();
	}
}
