/*
 * Defines a .NET MAUI resource dictionary, compiled ahead of time, whose entries are filled in
 * when an instance is constructed.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles {
    
    
    /// <summary>
    /// Storage class for XAML resources.
    /// </summary>
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class AutoComplete : global::Microsoft.Maui.Controls.ResourceDictionary {
        
        public AutoComplete() {
            // Populates the dictionary's entries. Without this call, the new dictionary would stay
            // empty.
            this.InitializeComponent();
        }
    }
}
