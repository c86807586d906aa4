using Telerik.Maui;
using Telerik.Maui.Controls.Scheduling;
using Telerik.Maui.Controls.Scheduling.EditDialog;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Graphics = Microsoft.Maui.Graphics;
namespace Telerik.Theming.Telerik.Styles
{
	/// <summary>
	/// Defines a ResourceDictionary which contains the default styles.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Scheduler : ResourceDictionary
	{
		/// <summary>
		/// Initializes a new instance of the  <see cref="Scheduler"/> class.
		/// </summary>
		public Scheduler()
			: base()
		{
			// Builds the dictionary's styles from the compiled markup; without this call the
			// dictionary stays empty and controls using it get no default styles.
			InitializeComponent();
		}
	}
}
