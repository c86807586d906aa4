/*
 * A resource dictionary compiled from XAML that loads its markup-defined resources into itself
 * when constructed.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Telerik.Theming.Platform.Styles
{
    [Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Pickers : Microsoft.Maui.Controls.ResourceDictionary
    {
        public Pickers() {
            // This method is generated from the paired XAML file; skipping it leaves the
            // dictionary without its markup resources.
            this.InitializeComponent();
        }
    }
}
