using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls;
using Telerik.Maui;

namespace Telerik.Theming.Platform.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Sliders.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Sliders : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        private sealed partial class qm
        {
            /// <summary>
            /// The constructor is empty, so creating an instance sets no state and does not touch
            /// the enclosing dictionary's resources.
            /// </summary>
            public qm()
            {
            } // End of method qm.qm()

        } // End of nested class qm
    } // End of class Telerik.Theming.Platform.Styles.Sliders
} // End of namespace Telerik.Theming.Platform.Styles
