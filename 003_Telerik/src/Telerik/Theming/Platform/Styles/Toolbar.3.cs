namespace Telerik.Theming.Platform.Styles;

using global::System;
using global::System.Runtime.CompilerServices;
using global::Microsoft.Maui.Controls;
using global::Microsoft.Maui.Controls.Xaml;
using global::Microsoft.Maui.Controls;
using global::System.Runtime.InteropServices;

/// <summary>
/// Class Toolbar.
///
/// Styles for Toolbar controls
/// </summary>
[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute(@"TelerikTheming\Styles\Platform\Toolbar.xaml")]
[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class Toolbar : global::Microsoft.Maui.Controls.ResourceDictionary {
}
