namespace NorleRia.Services;

/// <summary>
/// Keeps <em>shown</em> pages current without fetching for ones that are not on screen.
///
/// <para>A change that arrives while the page is hidden marks it <em>dirty</em>, and the
/// page refreshes once when it is shown again.  Nothing is fetched while bulk work is
/// active, and refreshes never overlap.</para>
///
/// <para>Each refresh waits a short settle first: the longer one for changes that arrive
/// on their own, and a much shorter one when the page has just come back on screen.</para>
/// </summary>
public sealed class ViewRefresh
{
    /// <summary>The wait before a refresh that a change triggered.</summary>
    internal static readonly TimeSpan DefaultSettle = TimeSpan.FromMilliseconds(150);

    /// <summary>The wait before a refresh when the page has just come back on screen.</summary>
    private static readonly TimeSpan ShownSettle = TimeSpan.FromMilliseconds(16);

    private readonly ViewActivity _activity;
    private readonly string? _page;
    private readonly Func<Task> _refresh;
    private readonly Func<bool> _alsoShownWhen;
    private readonly TimeSpan _settle;
    private bool _dirty;
    private bool _scheduled;
    private bool _running;

    internal ViewRefresh(ViewActivity activity, string? page, Func<Task> refresh,
                         Func<bool> alsoShownWhen, TimeSpan settle)
    {
        _activity       = activity;
        _page           = page;
        _refresh        = refresh;
        _alsoShownWhen  = alsoShownWhen;
        _settle         = settle;
    }

    /// <summary>A change has arrived that this page has not seen.</summary>
    public bool Pending => _dirty;

    /// <summary>A change has arrived that the page may pick up while it is on screen.</summary>
    public void Request()
    {
        MainThread.BeginInvokeOnMainThread(() => { _dirty = true; Pump(shown: false); });
    }

    /// <summary>The page re-entered the screen; a pending change is refreshed now.</summary>
    public void Recheck()
    {
        MainThread.BeginInvokeOnMainThread(() => Pump(shown: true));
    }

    /// <summary>
    /// A null page is treated as always shown, so only bulk work holds it back.
    /// </summary>
    private bool MayRun =>
        !_activity.BulkActive &&
        (_page == null
            ? true
            : _activity.ShownPage == _page || (_alsoShownWhen?.Invoke() ?? false));

    internal void Pump(bool shown)
    {
        // Does nothing unless a change is unseen, no refresh is waiting or in progress, bulk work
        // is idle and the page is on screen. A skipped change stays dirty until Recheck or the end
        // of a refresh pumps again.
        if (!_dirty || _scheduled || _running || !MayRun)
        {
            return;
        }

        _scheduled = true;
        _ = RunAsync(shown ? ShownSettle : _settle);
    }

    private async Task RunAsync(TimeSpan settle)
    {
        try
        {
            await Task.Delay(settle);
        }
        finally
        {
            _scheduled = false;
        }

        // Conditions may have changed during the settle, so they are checked again before
        // fetching.
        if (!_dirty || _running || !MayRun)
        {
            return;
        }

        // Cleared before the refresh starts, so a change that arrives during it marks the page
        // dirty again and is picked up afterwards.
        _dirty   = false;
        _running = true;
        try
        {
            await _refresh();
        }
        catch (Exception ex)
        {
            // A failed refresh is only logged, and the loop carries on.
            System.Diagnostics.Debug.WriteLine($"ViewRefresh({_page}): {ex.Message}");
        }
        finally
        {
            _running = false;
            // Picks up any change that arrived while the refresh ran, so none are lost even though
            // refreshes never overlap.
            Pump(shown: false);
        }
    }
}
