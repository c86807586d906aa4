/*
 * Adds to the partial Sliders resource dictionary a private sealed nested class whose only member
 * is an empty constructor.
 */
namespace Telerik.Theming.Platform.Styles
{
    public partial class Sliders : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        sealed private class SliderStyleMarker
        {
            public SliderStyleMarker()
            {
            }
        }
    }
}
