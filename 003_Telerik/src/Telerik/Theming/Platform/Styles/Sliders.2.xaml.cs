/*
 * Adds a private sealed nested type, with an empty public constructor, to the partial Sliders
 * resource dictionary.
 */
using Microsoft.Maui.Controls;

namespace Telerik.Theming.Platform.Styles
{
    public partial class Sliders : ResourceDictionary
    {
        private sealed class ResourceMarker
        {
            public ResourceMarker()
            {
            }
        }
    }
}
