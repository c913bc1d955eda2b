/*
 * Holds the outcome of a single module run: a success flag, a short summary, a markdown report, an
 * optional structured report and log entries. Instances are built through the Ok and Failed
 * factories. Their two- and three-argument overloads forward to the four-argument ones, which set
 * every property. The Ok and Failed families differ only in the Success value they set.
 */
using System;
using System.Collections.Generic;

namespace SoldaRen.Abstractions;

/// <summary>
/// Final result produced by a module after a successful or failed run.
/// </summary>
public sealed class ModuleExecutionResult
{
    public bool Success { get; init; }

    public string Summary { get; init; } = string.Empty;

    public string ReportMarkdown { get; init; } = string.Empty;

    /// <summary>
    /// Stays null unless a four-argument factory receives a report or an initializer sets one
    /// directly.
    /// </summary>
    public DiagnosticReport? StructuredReport { get; init; }

    /// <summary>
    /// Defaults to a shared empty array, so consumers can enumerate Entries without a null check.
    /// </summary>
    public IReadOnlyList<DiagnosticLogEntry> Entries { get; init; } =
        Array.Empty<DiagnosticLogEntry>();

    public static ModuleExecutionResult Ok(
        string summary,
        string reportMarkdown)
    {
        return Ok(summary, reportMarkdown, entries: null, structuredReport: null);
    }

    public static ModuleExecutionResult Ok(
        string summary,
        string reportMarkdown,
        IReadOnlyList<DiagnosticLogEntry> entries)
    {
        return Ok(summary, reportMarkdown, entries, structuredReport: null);
    }

    /// <summary>
    /// A null entries argument becomes an empty array, so Entries is never null here, while
    /// structuredReport may stay null.
    /// </summary>
    public static ModuleExecutionResult Ok(
        string summary,
        string reportMarkdown,
        IReadOnlyList<DiagnosticLogEntry>? entries,
        DiagnosticReport? structuredReport)
    {
        return new ModuleExecutionResult
        {
            Success = true,
            Summary = summary,
            ReportMarkdown = reportMarkdown,
            StructuredReport = structuredReport,
            Entries = entries ?? Array.Empty<DiagnosticLogEntry>()
        };
    }

    public static ModuleExecutionResult Failed(
        string summary,
        string reportMarkdown)
    {
        return Failed(summary, reportMarkdown, entries: null, structuredReport: null);
    }

    public static ModuleExecutionResult Failed(
        string summary,
        string reportMarkdown,
        IReadOnlyList<DiagnosticLogEntry> entries)
    {
        return Failed(summary, reportMarkdown, entries, structuredReport: null);
    }

    /// <summary>
    /// Mirrors the four-argument Ok but sets Success to false, and also replaces null entries with
    /// an empty array.
    /// </summary>
    public static ModuleExecutionResult Failed(
        string summary,
        string reportMarkdown,
        IReadOnlyList<DiagnosticLogEntry>? entries,
        DiagnosticReport? structuredReport)
    {
        return new ModuleExecutionResult
        {
            Success = false,
            Summary = summary,
            ReportMarkdown = reportMarkdown,
            StructuredReport = structuredReport,
            Entries = entries ?? Array.Empty<DiagnosticLogEntry>()
        };
    }
}
