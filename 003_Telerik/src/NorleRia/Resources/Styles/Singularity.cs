/*
 * A MAUI resource dictionary whose constructor runs its component initialization.
 */
namespace NorleRia.Resources.Styles;

public partial class Singularity : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public Singularity()
        {
            this.InitializeComponent();
        }
    }
