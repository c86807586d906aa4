namespace NorleRia.Services;

/// <summary><see cref="IUiDispatcher"/> over the main thread's dispatcher.</summary>
public sealed class UiDispatcher : IUiDispatcher
{
    public void BeginInvoke(Action action) => MainThread.BeginInvokeOnMainThread(action);
}
