/*
 * Nests a private sealed StyleHelper class inside the Chat resource dictionary; its only member
 * here is an empty constructor.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System.Runtime.CompilerServices;
using global::Telerik.Theming;
using global::Telerik.Theming.Telerik.Styles;
namespace Telerik.Theming.Telerik.Styles{
	public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary{
		private sealed partial class StyleHelper{
			/// <summary>
			/// Takes no arguments and runs no code, so creating a StyleHelper needs no prior setup.
			/// </summary>
			public StyleHelper(){
			}
		}
	}
}
