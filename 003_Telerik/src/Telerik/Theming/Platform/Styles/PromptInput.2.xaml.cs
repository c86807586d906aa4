/*
 * Pairs a XAML resource dictionary with compiled XAML; the class adds no logic, and its
 * parameterless constructor runs no code.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Telerik.Maui.Controls.PromptInput;
using Telerik.Maui.Controls.PromptInput.Primitives;
using Telerik.Maui.Controls.Compatibility;

namespace Telerik.Theming.Platform.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PromptInput: ResourceDictionary
	{
		public PromptInput()
		{
		}

	}
}
