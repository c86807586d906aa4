using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Converters;

namespace NorleRia.Resources.Styles;

/// <summary>
/// FrostGrid Color Palette - Ice Blue to Teal Gradient Scheme
/// 
/// This refined palette emphasizes deep frost blues with teal accents,
/// creating a cohesive FROST grid experience with high contrast for optimal readability.
/// </summary>
public partial class FrostGrid : ResourceDictionary
{
	/// <summary>
	/// Merges the keyed colors from the paired XAML so controls can look them up by key.
	/// </summary>
	public FrostGrid()
	{
		// Must run first; without it the dictionary holds no colors.
		InitializeComponent();
	}
}
