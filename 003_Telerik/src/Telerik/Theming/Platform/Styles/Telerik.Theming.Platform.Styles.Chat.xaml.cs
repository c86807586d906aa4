/*
 * Builds a MAUI resource dictionary from its compiled XAML, then runs a second style setup step in
 * the constructor.
 */
namespace Telerik.Theming.Platform.Styles
{
    using Microsoft.Maui.Controls.Xaml;
    
        [XamlCompilation(XamlCompilationOptions.Compile)]
        [XamlFilePath("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
        public partial class Chat : Microsoft.Maui.Controls.ResourceDictionary
        {
            
            public Chat()
            {
                // Loads the XAML-defined resources first, so they exist before InitializeStyles
                // runs.
                InitializeComponent();
                InitializeStyles();
            }
        }
}
