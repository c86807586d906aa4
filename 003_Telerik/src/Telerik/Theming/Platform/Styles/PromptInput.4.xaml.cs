/*
 * Declares a partial MAUI resource dictionary with a nested sealed partial helper whose
 * constructor does nothing.
 */
using Microsoft.Maui.Controls;

namespace Telerik.Theming.Platform.Styles;

public partial class PromptInput : ResourceDictionary
{
	private sealed partial class Helper
	{
		public Helper()
		{
		}
	}
}
