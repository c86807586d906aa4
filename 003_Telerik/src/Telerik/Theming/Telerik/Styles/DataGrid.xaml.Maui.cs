/*
 * Defines a resource dictionary of styles whose entries are filled from a XAML file only when
 * InitializeComponent runs, so that method must be called before any resource is read from the
 * dictionary.
 */
namespace Telerik.Theming.Telerik.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePath("TelerikTheming\\Styles\\Telerik\\DataGrid.xaml")]
    public partial class DataGrid : global::Microsoft.Maui.Controls.ResourceDictionary
    {
    
        /// <summary>
        /// Loads the XAML by parsing it at run time, not by the compiled path set on the class, so
        /// the trimming and dynamic-code warnings are suppressed around that call.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "0.0.0.0")]
        [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Skip)]
        [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Already declared at the type level")]
        [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL3050:RequiresDynamicCode", Justification = "Already declared at the type level")]
            public 
            void 
            InitializeComponent() {
            #pragma warning disable IL2026, IL3050
            global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(this, typeof(global::Telerik.Theming.Telerik.Styles.DataGrid));
            #pragma warning restore IL2026, IL3050
        }
    }
}
