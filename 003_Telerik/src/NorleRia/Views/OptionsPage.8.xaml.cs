/*
 * Scrolls the options page to a named section: the section is found by automation id, its vertical
 * offset is summed up the parent chain to the scroll content, and the scroll view animates there.
 * A missing section instead posts a status message on the current view model.
 */
using Microsoft.Maui.Controls;
using NorleRia.ViewModels;
using NESSviewer.Core.Models;
using System.Diagnostics;

namespace NorleRia.Views;

public partial class OptionsPage : ContentPage, INavigationSectionTarget, IRefreshOnShow
{
    public void NavigateToSection(string sectionName)
    {
        if (Content == null) return;

        VisualElement? target = FindByAutomationId(sectionName);

        if (target == null)
        {
            CurrentVm?.SetStatus($"Section '{sectionName}' not found on this page.");
            return;
        }

        double y = GetYOffsetWithinScrollContent(target);
        // Clamping keeps targets near the top from producing a negative scroll, e.g. y = 10 gives
        // -14, which scrolls to 0.
        _ = MainScroll?.ScrollToAsync(0, Math.Max(0, y - 24), true);
    }

    double GetYOffsetWithinScrollContent(VisualElement target)
    {
        const double headerOffset = 24;
        double y = 0;
        Element? current = target;

        // Holds the first element visited; reaching it again means the parent chain cycles, so
        // double.MaxValue is returned.
        Element? loopProtection = null;

        while (current is not null && current != MainScroll?.Content)
        {
            if (ReferenceEquals(current, loopProtection))
            {
                Debug.WriteLine("[BUG]Loop detected in GetYOffsetWithinScrollContent");
                return double.MaxValue;
            }
            else
                loopProtection ??= current;

            // Try to add Bounds.Y if it's a VisualElement, otherwise fall back to Y property
            if (current is VisualElement ve)
                y += ve.Bounds.Y;
            else if (current is View v)
                y += v.Y;

            // Each Bounds.Y is relative to its parent, so the sum is the offset inside the scroll
            // content.
            current = current.Parent;
        }

        return y - headerOffset;
    }
}
