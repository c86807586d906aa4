/*
 * Resource dictionary whose constructor fills itself with its markup-declared resources.
 */
using Telerik.Maui;
using Telerik.Maui.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Telerik.Theming.Telerik.Styles
{
    public partial class Chat : Microsoft.Maui.Controls.ResourceDictionary
    {
        public Chat()
        {
            // Loads those entries, so none exist until this call runs.
            InitializeComponent();
        }
    }
}
