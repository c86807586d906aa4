/*
 * Adapts the source-control check-in diagnostics interface for the baseline editor view by sending
 * its informational and warning messages to the editor's diagnostics log, each tagged with a file
 * path given at construction.
 */
using VelriLio.Maui.Baseline.Converters;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.Baseline.ViewModels.Mapping;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.Services.Export;
using VelriLio.Maui.Baseline.Services.Mapping;
using VelriLio.Maui.Baseline.Services.Scc;
using VelriLio.Maui.Baseline.Services.Stig;
using CoreBaselineSetting = VelriLio.Core.Baseline.BaselineSetting;
using Telerik.Maui.Controls.DataGrid;
using Telerik.Maui.Controls.Notification;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    /// <summary>
    /// Each instance captures one file path through its primary constructor and puts it in front of
    /// every message it logs, so entries for different files can be told apart in the shared log.
    /// </summary>
    private sealed class BaselineEditorDiagnosticsScope(string filePath) : VelriLio.Core.Scc.ISccCheckinDiagnostics
    {
        /// <summary>
        /// Operation entry and exit log nothing here; only Info and Warning write to the log.
        /// </summary>
        public void EnterOperation(VelriLio.Core.Scc.SccDiagnosticsOperationKind kind, string method, int processId, int threadId) { }

        public void ExitOperation(bool success, Exception? ex) { }

        public void Info(string message) => BaselineEditorDiagnostics.Log($"{filePath} {message}");

        /// <summary>
        /// Warnings get the same path prefix plus a WARNING marker, so path a.xml with message x
        /// logs "a.xml WARNING x".
        /// </summary>
        public void Warning(string message) => BaselineEditorDiagnostics.Log($"{filePath} WARNING {message}");
    }
}
