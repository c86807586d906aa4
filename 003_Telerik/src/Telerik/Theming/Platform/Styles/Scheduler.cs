/*
 * Makes Scheduler a MAUI ResourceDictionary that nests a private sealed ResourceHolder class with
 * a parameterless constructor.
 */
using Microsoft.Maui.Controls;

namespace Telerik.Theming.Platform.Styles
{
    public partial class Scheduler : ResourceDictionary
    {
        private sealed partial class ResourceHolder
        {
            public ResourceHolder()
            {
            }
        }
    }
}
