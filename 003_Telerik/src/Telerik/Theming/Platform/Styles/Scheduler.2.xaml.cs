/*
 * Declares Scheduler as a resource dictionary whose XAML is compiled ahead of time through
 * XamlCompilation and tied by XamlFilePath to the Scheduler.xaml path, and nests a private sealed
 * StyleInitializer type.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Telerik.Maui.Controls.Compatibility.Commands;
using Telerik.Maui.Controls.Compatibility;
using Telerik.Maui.Controls.Compatibility.Notifications;
using Telerik.Maui.Controls.Compatibility.Scheduler;
using Telerik.Maui.Controls.Compatibility.Scheduler.Editor;
using Telerik.Maui.Controls.Compatibility.Scheduler.Editor.Views;
using Telerik.Maui.Controls.Compatibility.Scheduler.Settings;
using Telerik.Maui.Controls.Compatibility.Scheduler.Views.Day;
using Telerik.Maui.Controls.Compatibility.Scheduler.Views.Month;
using Telerik.Maui.Controls.Compatibility.Scheduler.Views.Timeline;
using Telerik.Maui.Controls.Compatibility.SvgImage;

namespace Telerik.Theming.Platform.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("TelerikTheming\\Styles\\Platform\\Scheduler.xaml")]
	public partial class Scheduler : ResourceDictionary
	{
		private sealed partial class StyleInitializer
		{
			/// <summary>
			/// The constructor takes no arguments and runs no statements, so creating a
			/// StyleInitializer sets no state.
			/// </summary>
			public StyleInitializer()
			{
			}
		}
	}
}
