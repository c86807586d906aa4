using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace Telerik.Theming.Platform.Styles
{
    public partial class DataGrid : ResourceDictionary
	{
		private sealed partial class mk
		{
		}
	}
}
