using System.ComponentModel;

namespace NorleRia.ViewModels;

/// <summary>One tab of the Analyze page: a findings view or a presence check.</summary>
public interface IAnalyzeTab : INotifyPropertyChanged
{
    /// <summary>The key its saved grid layout and its saved tab entry go by.</summary>
    string PersistenceKey { get; }
    string DisplayName { get; set; }
    /// <summary>False for the primary view, which never closes.</summary>
    bool IsClosable { get; }
    /// <summary>True while the tab shows in its own window.</summary>
    bool IsPoppedOut { get; set; }
    /// <summary>Lets go of what the tab holds once it is closed.</summary>
    void Cleanup();
}
