/*
 * Declares part of a resource dictionary class with a nested, private, empty state type.
 */
using Microsoft.Maui.Controls;

namespace Telerik.Theming.Platform.Styles;

public partial class Scheduler : ResourceDictionary
{
	private sealed partial class ResourceState
	{
		public ResourceState()
		{
		}
	}
}
