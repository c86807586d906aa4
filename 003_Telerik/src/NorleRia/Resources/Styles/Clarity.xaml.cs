/*
 * Creates a MAUI resource dictionary that gets its entries from its XAML markup.
 */
using Microsoft.Maui.Controls;
namespace NorleRia.Resources.Styles
{
public partial class Clarity : ResourceDictionary
{
public Clarity()
{
InitializeComponent();
}
}
}
