using VelriLio.Maui.RemediationPlan.Models;

namespace VelriLio.Maui.RemediationPlan.Services;

/// <summary>
/// A loaded plan: the file it came from, and the file its saves go to (the same file, or a .json
/// beside a legacy .xml one).
/// </summary>
public sealed record RemediationPlanLoadResult(RemediationPlanDocument Document, string FilePath, string SavePath, bool IsLegacyXml);

/// <summary>A plan file that could not be read or written; the message names the file.</summary>
public sealed class RemediationPlanFileException(string message, Exception? inner = null) : Exception(message, inner);
