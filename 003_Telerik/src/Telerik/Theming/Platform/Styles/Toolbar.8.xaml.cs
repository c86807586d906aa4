using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;
using Telerik.Maui;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.Compatibility;
using Telerik.Theming;

namespace Telerik.Theming.Platform.Styles
{
	/// <summary>
	/// Compiled XAML means markup errors surface at build time; the class body stays empty because
	/// all styles come from Toolbar.xaml.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("TelerikTheming\\Styles\\Platform\\Toolbar.xaml")]
	public partial class Toolbar : ResourceDictionary
	{
	}
}
