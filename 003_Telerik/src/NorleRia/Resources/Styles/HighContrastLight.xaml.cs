/*
 * Resource dictionary whose entries come from its paired XAML markup.
 */
namespace NorleRia.Resources.Styles;

public partial class HighContrastLight : ResourceDictionary
{
	/// <summary>
	/// InitializeComponent loads the XAML-defined resources; without it the dictionary stays empty.
	/// </summary>
	public HighContrastLight()
	{ InitializeComponent(); }
}
