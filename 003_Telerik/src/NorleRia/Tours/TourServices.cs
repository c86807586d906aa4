using VelriLio.Tours;

namespace NorleRia.Tours;

/// <summary>
/// The shared tour runner, and the way a page hooks into it: pages register actions a tour can call,
/// and restores that put the page's state back once a tour is over.
/// </summary>
public static class TourServices
{
  public static TourRunner? Runner { get; internal set; }

  /// <summary>
  /// Raised when a tour session ends, so a page can clear its state.
  /// </summary>
  public static event Action? SessionEnding;

  internal static void RaiseSessionEnding()
    => SessionEnding?.Invoke();

  /// <summary>
  /// What pages need run to put their data back when a walkthrough finishes.
  /// </summary>
  static readonly List<Func<Task>> Restores = new();

  /// <summary>
  /// Entries are never removed. A page that registers twice has its restore run twice at every
  /// session end.
  /// </summary>
  public static void RegisterRestore(Func<Task> restore)
    => Restores.Add(restore);

  /// <summary>
  /// Runs every registered restore. It never falls down; one page failing to restore must not stop the
  /// others from running.
  /// </summary>
  internal static async Task RunRestoresAsync(Action<string, Exception> log)
  {
    // Restores run one at a time in registration order, and each is awaited before the next
    // starts.
    foreach (var restore in Restores)
    {
      // The await sits inside the try, so a restore that throws at once and one whose task faults
      // are both logged the same way.
      try { await restore(); }
      catch (Exception e) { log("A page could not put back its data", e); }
    }
  }

  /// <summary>
  /// While Runner is null the registration is dropped, not kept for later, so a page has to
  /// register its actions after the runner has been set.
  /// </summary>
  public static void RegisterAction(string name, Func<string?, Task> handler)
    => Runner?.RegisterAction(name, handler);

  public static void RegisterAction(string name, Action<string?> handler)
    => Runner?.RegisterAction(name, arg =>
    {
      handler(arg);
      return Task.CompletedTask;
    });
}

/// <summary>
/// Lets a walkthrough point at a control by the role it plays instead of recording where it sits. The
/// key is a role; a page attaches it to a control with <see cref="TourTarget"/>.
/// </summary>
/// <remarks>
/// Several controls can carry the same key; a walkthrough that asks for the key is given whichever of
/// them is on screen at the moment it asks.
/// </remarks>
public static class TourTarget
{
  public static readonly BindableProperty KeyProperty = BindableProperty.CreateAttached(
    "Key", typeof(string), typeof(TourTarget), defaultValue: null,
    propertyChanged: OnKeyChanged);

  public static string? GetKey(BindableObject view) => (string?)view.GetValue(KeyProperty);
  public static void SetKey(BindableObject view, string? value) => view.SetValue(KeyProperty, value);

  /// <summary>
  /// Every element each key has been attached to, most recent last.
  /// Weak, so a control that leaves the tree gives up its key on its own.
  /// </summary>
  static readonly Dictionary<string, List<WeakReference<VisualElement>>> Registry
    = new(StringComparer.OrdinalIgnoreCase);

  /// <summary>
  /// A bindable that is not a VisualElement keeps the value but is never registered, so Find cannot
  /// return it.
  /// </summary>
  static void OnKeyChanged(BindableObject bindable, object? oldValue, object? newValue)
  {
    if (bindable is not VisualElement element) return;

    // The element's registration under its old key is dropped, together with any entries whose control
    // has already gone.
    var stale = oldValue as string;
    if (stale is not null && Registry.TryGetValue(stale, out var oldList))
      oldList.RemoveAll(w => !w.TryGetTarget(out var t) || ReferenceEquals(t, element));

    // A null or empty key only unregisters. Because the old entry is removed first, an element
    // sits at most once in any key's list.
    if (newValue is string key && key.Length > 0)
    {
      if (!Registry.TryGetValue(key, out var list))
        Registry[key] = list = new();
      // Appended last, so Find's FirstOrDefault prefers the earliest-registered showing control.
      list.Add(new(element));
    }
  }

  /// <summary>
  /// The first showing element registered under any of the keys, tried in order; <c>null</c> when
  /// nothing with those roles is on screen.
  /// </summary>
  public static VisualElement? Find(IEnumerable<string> keys)
  {
    // The window preference applies within one key only. An earlier key's off-screen control still
    // wins over a later key's visible one.
    foreach (var key in keys)
      if (Showing(key).FirstOrDefault() is { } element) return element;
    return null;
  }

  /// <summary>
  /// Every showing element registered under the given keys, each listed once.
  /// </summary>
  public static List<VisualElement> FindAll(IEnumerable<string> keys)
  {
    var found = new List<VisualElement>();
    foreach (var key in keys)
      foreach (var element in Showing(key))
        if (!found.Contains(element)) found.Add(element);
    return found;
  }

  /// <summary>
  /// The controls registered under this key that are showing right now.
  /// </summary>
  static List<VisualElement> Showing(string key)
  {
    if (!Registry.TryGetValue(key, out var list)) return new();
    // Lookups also prune collected references, so this mutates the registry.
    list.RemoveAll(w => !w.TryGetTarget(out _));

    var showing = new List<VisualElement>();
    foreach (var weak in list)
      if (weak.TryGetTarget(out var element) && IsShowing(element))
        showing.Add(element);

    // With more than one candidate, prefer those inside the window; if none is, keep them all.
    if (showing.Count < 2) return showing;
    var inWindow = showing.Where(IsInWindow).ToList();
    return inWindow.Count > 0 ? inWindow : showing;
  }

  /// <summary>
  /// Whether an element lies inside its window's area, adding up each ancestor's position and
  /// translation and taking scrolling into account.
  /// </summary>
  static bool IsInWindow(VisualElement element)
  {
    var window = element.Window;
    // With no window there is nothing to measure against, so the element counts as inside.
    if (window is null) return true;

    var x = 0d; var y = 0d;
    Element? e = element;
    while (e is VisualElement ve)
    {
      x += ve.X + ve.TranslationX;
      y += ve.Y + ve.TranslationY;
      // For example, content at Y=800 in a ScrollView scrolled to 600 ends up at y=200.
      if (ve.Parent is ScrollView sv) { x -= sv.ScrollX; y -= sv.ScrollY; }
      e = ve.Parent;
    }
    // Any overlap counts. A control at x=-50 that is 60 wide still reaches x=10.
    return x + element.Width > 0 && y + element.Height > 0 && x < window.Width && y < window.Height;
  }

  /// <summary>
  /// Gives walkthrough keys to controls whose AutomationId matches a wanted key.
  /// </summary>
  /// <remarks>
  /// Only keys containing a dot that have no live registration are looked for. A control that already
  /// has a key keeps it.
  /// </remarks>
  public static bool AdoptAutomationIds(IEnumerable<string> keys)
  {
    // AutomationIds must match exactly, while HasLive looks the key up ignoring case.
    var wanted = keys.Where(k => k.Contains('.') && !HasLive(k))
                     .ToHashSet(StringComparer.Ordinal);
    if (wanted.Count == 0 || Application.Current is not { } application) return false;

    var adopted = false;
    foreach (var window in application.Windows)
    {
      if (window.Page is not IVisualTreeElement page) continue;
      foreach (var candidate in page.GetVisualTreeDescendants().OfType<VisualElement>())
      {
        var id = candidate.AutomationId;
        if (string.IsNullOrEmpty(id) || !wanted.Contains(id)) continue;
        if (GetKey(candidate) is null) SetKey(candidate, id);
        // This is true for any matching control, even one that kept a different key.
        adopted = true;
      }
    }
    return adopted;
  }

  static bool HasLive(string key) =>
    Registry.TryGetValue(key, out var list) && list.Any(w => w.TryGetTarget(out _));

  public static bool IsShowing(VisualElement element)
  {
    if (element.Handler is null || element.Width <= 0 || element.Height <= 0) return false;
    // Any hidden ancestor hides the element. Opacity is not checked.
    for (Element? e = element; e is not null; e = e.Parent)
      if (e is VisualElement { IsVisible: false }) return false;
    return true;
  }
}
