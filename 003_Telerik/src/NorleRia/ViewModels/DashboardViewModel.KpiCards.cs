/*
 * Holds the figures shown on the dashboard's KPI cards as observable state. Most cards pair an
 * integer primary figure with a string secondary line, and four further strings serve as severity
 * labels. The CommunityToolkit source generator turns each [ObservableProperty] field into a
 * public property (for example, _primaryKev becomes PrimaryKev) that raises change notifications,
 * which is why the class must be partial.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NorleRia.Helpers;
using System.ComponentModel; using System.Diagnostics;
namespace NorleRia.ViewModels;
public partial class DashboardViewModel : BaseViewModel{
/// <summary>
/// Bind to and assign the generated properties rather than the fields, because writing a field
/// directly raises no change notification.
/// </summary>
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
/// <summary>
/// These labels are numbered rather than named, and like every string field here they stay null
/// until assigned.
/// </summary>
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
