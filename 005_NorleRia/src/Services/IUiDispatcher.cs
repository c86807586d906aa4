namespace NorleRia.Services;

/// Thin wrapper around the platform UI dispatcher (post a delegate back to the
/// main thread). v1 used `App.Current.Dispatcher.BeginInvoke(...)` for every
/// background-thread → UI mutation in ScansViewModel; the AutoViewModel
/// non-command "Refresh X" helpers were called from background continuations.
///
/// In production this resolves to Microsoft.Maui.Controls.Application.Current.Dispatcher,
/// which MAUI guarantees is non-null once the app window is up. Tests can swap-in a
/// synchronous fake without needing a MAUI runtime.
public interface IUiDispatcher
{
    /// <summary>
    /// Posts the action to run later on the UI thread and returns without waiting for it; code that
    /// needs the result must not assume the action has already run.
    /// </summary>
    void BeginInvoke(Action action);
}
