/*
 * A resource dictionary whose entries come from its paired XAML, compiled at build time.
 */
using Telerik.Maui;
using System.Diagnostics.CodeAnalysis;

namespace Telerik.Theming.Platform.Styles
{
    [Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class SegmentedControl : Microsoft.Maui.Controls.ResourceDictionary {
        
        public SegmentedControl() {
            // Fills this dictionary with the resources declared in that XAML.
            this.InitializeComponent();
        }
    }
}
