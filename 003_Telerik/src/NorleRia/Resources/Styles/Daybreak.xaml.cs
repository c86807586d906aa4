/*
 * Code-behind for a MAUI resource dictionary whose entries are declared in XAML.
 */
namespace NorleRia.Resources.Styles
{
    public partial class Daybreak : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public Daybreak()
        {
            // Fills the dictionary from its XAML markup.
            InitializeComponent();
        }
    }
}
