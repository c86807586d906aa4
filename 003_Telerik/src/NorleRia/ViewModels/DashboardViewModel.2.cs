using CommunityToolkit.Maui.Media; using CommunityToolkit.Mvvm.ComponentModel; using NESSviewer.Core; using NESSviewer.Core.Models;
using NESSviewer.Core.Services; using NorleRia.Helpers; using VelriLio.Maui.EmassKit;
using NorleRia.Pages; using System.ComponentModel; using System.Diagnostics;
namespace NorleRia.ViewModels;
public partial class DashboardViewModel : BaseViewModel{[ObservableProperty][NotifyPropertyChangedFor(nameof(HasScanStatusPlugins))] private IReadOnlyList<ScanPluginDetail> _scanStatusPlugins = Array.Empty<ScanPluginDetail>();
/// <summary>
/// Notification fires only on assignment, so replace the whole list rather than changing it in
/// place, or HasScanStatusTroubleshooting and bound views won't refresh.
/// </summary>
[ObservableProperty][NotifyPropertyChangedFor(nameof(HasScanStatusTroubleshooting))] private IReadOnlyList<ScanPluginDetail> _scanStatusTroubleshooting = Array.Empty<ScanPluginDetail>();
[ObservableProperty][NotifyPropertyChangedFor(nameof(HasScanStatusInfo))] private IReadOnlyList<ScanInfoField> _scanStatusInfoFields = Array.Empty<ScanInfoField>();
/// <summary>
/// Both the parsed fields above and this raw text feed HasScanStatusInfo, so each must notify it;
/// dropping either attribute leaves that flag stale when only one source changes.
/// </summary>
[ObservableProperty][NotifyPropertyChangedFor(nameof(HasScanStatusInfo))] private string? _scanStatusInfoRaw;
/// <summary>
/// ScanInfoToggleGlyph is derived from this flag and is re-raised on every toggle.
/// </summary>
[ObservableProperty][NotifyPropertyChangedFor(nameof(ScanInfoToggleGlyph))] private bool _scanStatusInfoExpanded;
[ObservableProperty] private int _totalScans;
[ObservableProperty] private int _totalHosts;
[ObservableProperty] private int _credentialedPercent;
[ObservableProperty] private int _totalIAVMs;
[ObservableProperty] private int _iavmAffectedHosts;
[ObservableProperty] private int _primaryFindings;
[ObservableProperty] private string _subFindings;
[ObservableProperty] private int _primaryCritical;
[ObservableProperty] private string _subCritical;
[ObservableProperty] private int _primaryHigh;
[ObservableProperty] private string _subHigh;
[ObservableProperty] private int _primaryMedium;
[ObservableProperty] private string _subMedium;
[ObservableProperty] private int _primaryLow;
[ObservableProperty] private string _subLow;
[ObservableProperty] private string _sevLabel1;
[ObservableProperty] private string _sevLabel2;
[ObservableProperty] private string _sevLabel3;
[ObservableProperty] private string _sevLabel4;
[ObservableProperty] private int _primaryExploitable;
[ObservableProperty] private string _subExploitable;
[ObservableProperty] private int _primaryKev;
[ObservableProperty] private string _subKev;
[ObservableProperty] private int _primaryEol;
[ObservableProperty] private string _subEol;
[ObservableProperty] private int _primaryAvgAge;
[ObservableProperty] private string _subAvgAge;
[ObservableProperty] private int _primaryLikelyExploited;
}
