/*
 * Turns a DashboardState into the short status label a binding shows. It converts one way only, so
 * bindings must not write back through it.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Converters;

/// <summary>
/// Maps a <see cref="DashboardState"/> to its short display label.
/// </summary>
public sealed class DashboardStateToTextConverter : IValueConverter
{
    /// <summary>
    /// Anything that is not a DashboardState, including null, reads "No data". So does any state
    /// outside Good, Warning and Bad.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is DashboardState state
            ? state switch
            {
                DashboardState.Good => "OK",
                DashboardState.Warning => "Warning",
                DashboardState.Bad => "Issues found",
                _ => "No data",
            }
            : "No data";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
