/*
 * Resource dictionary whose constructor fills itself from its paired XAML markup.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls;

namespace Telerik.Theming.Platform.Styles
{
    public partial class Rating : ResourceDictionary
    {
        public Rating()
        {
            // Skipping this call leaves the dictionary empty.
            this.InitializeComponent();
        }
    }
}
