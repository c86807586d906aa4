/*
 * Loads the resources declared in the companion XAML into a MAUI resource dictionary when it is
 * constructed.
 */
using Microsoft.Maui.Controls;

namespace NorleRia.Resources.Styles
{
    public partial class Graphite : ResourceDictionary
    {
        public Graphite()
        {
            InitializeComponent();
        }
    }
}
