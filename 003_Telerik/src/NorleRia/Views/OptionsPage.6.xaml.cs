/*
 * Part of OptionsPage: a private nested type that holds one platform's raw name, display name,
 * category and vendor, each settable only during object initialization.
 */
using Microsoft.Maui.Dispatching;
using NESSviewer.Core.Models;
using NESSviewer.Core.Services;
using NESSviewer.Core.ViewModels;
using NorleRia.Services;
using VelriLio.Maui.Baseline;

namespace NorleRia.Views;

public partial class OptionsPage : ContentPage, INavigationSectionTarget, IRefreshOnShow
{
    private sealed class PlatformEntry
    {
        /// <summary>
        /// The constructor does nothing, so values come only from object initializers and any
        /// property left out stays at its default.
        /// </summary>
        public PlatformEntry()
        {
        }

        public string RawName { get; init; }
        public string DisplayName { get; init; }
        public PlatformCategory Category { get; init; }
        public string Vendor { get; init; }
    }
}
