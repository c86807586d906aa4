/*
 * Declares the DataPager resource dictionary, holding a private sealed nested class nf with an
 * empty public constructor.
 */
namespace Telerik.Theming.Platform.Styles
{
	public partial class DataPager : global::Microsoft.Maui.Controls.ResourceDictionary
	{
		private sealed partial class nf
		{
			public nf()
			{
			}
		}
	}
}
