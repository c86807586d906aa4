namespace NorleRia.ViewModels {
  /// <summary>One editable Host Information / Network field: its name and its value.</summary>
  public sealed record HostInfoField(string Name, string Value);
}
