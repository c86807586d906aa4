/*
 * Extends a partial resource dictionary with a nested private sealed partial class whose
 * constructor does nothing.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Telerik.Maui;
using Telerik.Maui.Controls.Chat;

namespace Telerik.Theming.Platform.Styles;

public partial class Chat : ResourceDictionary
{
    private sealed partial class kp
    {
        /// <summary>
        /// Takes no arguments and runs no setup of its own.
        /// </summary>
        public kp()
        {
        }
    }
}
