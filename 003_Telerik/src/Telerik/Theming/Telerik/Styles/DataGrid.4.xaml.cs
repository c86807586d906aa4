using System.Numerics;

namespace Telerik.Theming.Telerik.Styles
{
    public partial class DataGrid  : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        private sealed partial class es
        {
        }
    }
}
