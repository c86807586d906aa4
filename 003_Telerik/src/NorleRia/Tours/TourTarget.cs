using Microsoft.Maui.Controls;

namespace NorleRia.Tours;

/// <summary>
/// Attached property that marks a VisualElement as a tour-addressable target.
/// XAML consumers write  Tours:TourTarget.Key="referral.table"
/// </summary>
public static class TourTarget
{
    public static readonly BindableProperty KeyProperty =
        BindableProperty.CreateAttached(
            "Key",
            typeof(string),
            typeof(TourTarget),
            default(string),
            BindingMode.OneWay,
            propertyChanged: OnKeyChanged);

    public static string GetKey(BindableObject view) => (string)view.GetValue(KeyProperty);
    public static void SetKey(BindableObject view, string value) => view.SetValue(KeyProperty, value);

    // Key -> cached weak set of tagged elements, so FindAll doesn't tree-walk the
    // whole page on every arrow press. Dead refs are pruned when a key is replaced
    // and on lookup.
    private static readonly Dictionary<string, List<WeakReference<VisualElement>>> Registry =
        new(StringComparer.OrdinalIgnoreCase);

    private static void OnKeyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not VisualElement element) return;

        // Drops this element from its previous key, pruning any collected entries in the same
        // pass, so retagging never leaves a stale match.
        if (oldValue is string old && Registry.TryGetValue(old, out var oldRefs))
            oldRefs.RemoveAll(w => !w.TryGetTarget(out var e) || ReferenceEquals(e, element));

        // A null or empty key only untags the element; re-setting the same key appends a second
        // reference, which FindAll deduplicates.
        if (newValue is string key && key.Length > 0)
        {
            if (!Registry.TryGetValue(key, out var refs))
                Registry[key] = refs = new();
            refs.Add(new WeakReference<VisualElement>(element));
        }
    }

    /// <summary>
    /// First element tagged with any of the keys that is actually on screen.
    /// Hidden, zero-sized, or detached matches are skipped in favour of the next key
    /// or next match.
    /// </summary>
    public static VisualElement? Find(IEnumerable<string> keys)
    {
        foreach (var key in keys)
        {
            // Keys compare case-insensitively, so "Referral.Table" and "referral.table" share one
            // list.
            if (!Registry.TryGetValue(key, out var refs)) continue;
            refs.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var weakRef in refs)
            {
                // Registration order decides which match wins when several of a key's elements are
                // showing.
                if (weakRef.TryGetTarget(out var element) && IsShowing(element))
                    return element;
            }
        }
        // Null when no key is registered or none of its elements is showing.
        return null;
    }

    /// <summary>All on-screen elements tagged with any of the keys, in key order (deduplicated).</summary>
    public static List<VisualElement> FindAll(IEnumerable<string> keys)
    {
        var found = new List<VisualElement>();
        foreach (var key in keys)
        {
            if (!Registry.TryGetValue(key, out var refs)) continue;
            refs.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var weakRef in refs)
            {
                // Linear Contains keeps the first key's order; an element tagged under two
                // requested keys appears once.
                if (weakRef.TryGetTarget(out var element)
                    && IsShowing(element)
                    && !found.Contains(element))
                    found.Add(element);
            }
        }
        return found;
    }

    /// <summary>
    /// Whether a candidate element has a native handler, a non-zero size, and is
    /// visible along with all of its ancestors.
    /// </summary>
    public static bool IsShowing(VisualElement element)
    {
        // Before layout Width and Height are -1, so an element that has not been measured yet
        // counts as not showing.
        if (element.Handler is null || element.Width <= 0 || element.Height <= 0)
            return false;
        // IsVisible reflects the element's own property; the ancestor chain matters

        // too, since a hidden panel hides everything inside it.
        for (Element? e = element; e is not null; e = e.Parent)
            if (e is VisualElement ve && !ve.IsVisible)
                return false;
        return true;
    }
}
