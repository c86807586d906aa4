using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    /// <summary>
    /// Describes a AIPrompt.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AIPrompt : ResourceDictionary
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AIPrompt"/> class.
        /// </summary>
        public AIPrompt()
        {
            // Loads the styles declared in the paired XAML into this dictionary; without it the
            // dictionary stays empty when merged.
            this.InitializeComponent();
        }
        #endregion
    }
}
