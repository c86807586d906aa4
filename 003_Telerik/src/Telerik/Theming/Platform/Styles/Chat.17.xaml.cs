/*
 * Extends the partial Chat resource dictionary with a private nested class whose constructor is
 * empty.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using FontAttributes = Microsoft.Maui.FontAttributes;
namespace Telerik.Theming.Platform.Styles {
	public partial class Chat : ResourceDictionary {
		private sealed partial class km {
			public km() {
			}
		}
	}
}
