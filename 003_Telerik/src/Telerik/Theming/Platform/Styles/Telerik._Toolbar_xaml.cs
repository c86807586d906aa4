namespace Telerik.Theming.Platform.Styles
{
	/// <summary>
	/// Class Toolbar.
	/// Implements the <see cref="Microsoft.Maui.Controls.ResourceDictionary" />
	/// </summary>
	/// <seealso cref="Microsoft.Maui.Controls.ResourceDictionary" />
	public partial class Toolbar : global::Microsoft.Maui.Controls.ResourceDictionary
	{
    }
}
