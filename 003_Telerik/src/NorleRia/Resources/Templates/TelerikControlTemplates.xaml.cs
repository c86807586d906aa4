/*
 * Code-behind for a MAUI resource dictionary whose entries are declared in its paired XAML.
 */
using Telerik.Maui;
using Telerik.Maui.Controls;

namespace NorleRia.Resources.Templates
{
    public partial class TelerikControlTemplates : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public TelerikControlTemplates()
        {
            // Loads the XAML-declared resources into this dictionary.
            InitializeComponent();
        }
    }
}
