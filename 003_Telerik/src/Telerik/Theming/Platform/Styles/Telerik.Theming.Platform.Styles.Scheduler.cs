/*
 * Declares Scheduler as a partial ResourceDictionary, linked by attribute to a XAML file path and
 * marked for compiled XAML loading. Its only member here is an empty nested class, and all
 * compiler warnings stay suppressed until the closing restore.
 */
#pragma warning disable
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Graphics.Converters;
using Telerik.Maui.Controls;
using Telerik.Theming.Platform.Styles.Buttons;
using Telerik.Theming.Platform.Styles.Lists;
using DataForm=Telerik.Theming.Platform.Styles.Lists.DataForm;
namespace Telerik.Theming.Platform.Styles {
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Scheduler.xaml")]
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class Scheduler: global::Microsoft.Maui.Controls.ResourceDictionary {
		/// <summary>
		/// Being private and sealed, this nested class cannot be used or subclassed outside
		/// Scheduler, and it holds no state.
		/// </summary>
		private sealed class Placeholder {
			public Placeholder() { }
		}
	}
}
#pragma warning restore
