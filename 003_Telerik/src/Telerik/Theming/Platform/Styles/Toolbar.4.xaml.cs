using Microsoft.Maui.Controls;

namespace Telerik.Theming.Platform.Styles
{
    public partial class Toolbar : ResourceDictionary
    {
        private sealed partial class ry
        {
        }
    }
}
