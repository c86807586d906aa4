/*
 * Declares DataGrid as a partial ResourceDictionary linked to a XAML file and set to compile its
 * XAML at build time, with a private nested ResourceHolder; all compiler warnings are turned off
 * from here to the end of the file.
 */
#pragma warning disable

namespace Telerik.Theming.Platform.Styles
{
    using System.Runtime.CompilerServices;

    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;
    using Microsoft.Maui.Controls.Internals;
    using Microsoft.Maui.Controls.PlatformConfiguration;

    using Telerik.Maui;
    using Telerik.Maui.Controls;

    using DataTemplates;
    using ControlTemplates;

    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\DataGrid.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        private sealed partial class ResourceHolder
        {
            /// <summary>
            /// The body is empty, and because ResourceHolder is private, only code inside DataGrid
            /// can call this constructor.
            /// </summary>
            public ResourceHolder()
            {
            }
        }
    }
}
