/*
 * Backs a MAUI resource dictionary, loading its XAML-declared resources when constructed.
 */
using Microsoft.Maui.Controls;
namespace NorleRia.Resources.Styles
{
    public partial class Aurora : ResourceDictionary
    {
        public Aurora()
        {
            InitializeComponent();
        }
    }
}
