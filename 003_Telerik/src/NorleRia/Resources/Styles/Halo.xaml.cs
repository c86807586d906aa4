/*
 * Backs a MAUI resource dictionary, loading its XAML-defined resources on construction.
 */
namespace NorleRia.Resources.Styles
{
	
	public partial class Halo  : Microsoft.Maui.Controls.ResourceDictionary
	{
		
		public Halo()
		{
			InitializeComponent();
		}
	}
}
