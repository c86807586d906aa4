/*
 * Adds to the partial AIPrompt resource dictionary a nested private sealed ResourceScope class,
 * whose only member here is an empty public parameterless constructor.
 */
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using NESSviewer.Views.Convert;
namespace Telerik.Theming.Platform.Styles
{
    public partial class AIPrompt : ResourceDictionary
    {
        private sealed partial class ResourceScope
        {
            public ResourceScope() { }
        }
    }
}
