using Microsoft.Maui.Controls;


namespace Telerik.Theming.Telerik.Styles
{
    public partial class TabView : ResourceDictionary
    {
        private sealed partial class StyleData
        {
        }
    }
}
