/*
 * Code-behind for a .NET MAUI resource dictionary whose resources are declared in XAML.
 */
namespace NorleRia.Resources.Styles
{
    public partial class Antares : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public Antares()
        {
            // Loads the XAML-declared resources into this dictionary when it is constructed.
            InitializeComponent();
        }
    }
}
