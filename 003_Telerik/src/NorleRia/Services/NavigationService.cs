namespace NESSviewer.Core.Services;

/// <summary>
/// The program's page navigation, handed to <c>App</c>. Pages are switched by the root page,
/// which receives <c>NavigateToPageMessage</c>.
/// </summary>
public interface INavigationService
{
}

public sealed class NavigationService : INavigationService
{
}
