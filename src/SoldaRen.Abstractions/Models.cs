/*
 * Immutable data models that describe a diagnostic report and its log entries. A DiagnosticReport
 * carries an overall severity, a title and summary, and separate lists of metrics, alerts, tables,
 * tree tables, charts and recommendations, plus free-form technical text.
 */
namespace SoldaRen.Abstractions;

public sealed record DiagnosticLogEntry(
    DateTimeOffset Timestamp,
    DiagnosticSeverity Severity,
    string Message,
    string? Details = null);

public sealed class DiagnosticReport
{
    public DiagnosticSeverity OverallSeverity { get; init; }

    public string Title { get; init; } = string.Empty;

    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Every list defaults to an empty array, so a report built without setting it enumerates as
    /// empty rather than null.
    /// </summary>
    public IReadOnlyList<DiagnosticMetric> Metrics { get; init; } = Array.Empty<DiagnosticMetric>();

    public IReadOnlyList<DiagnosticAlert> Alerts { get; init; } = Array.Empty<DiagnosticAlert>();

    public IReadOnlyList<DiagnosticTable> Tables { get; init; } = Array.Empty<DiagnosticTable>();

    public IReadOnlyList<DiagnosticTreeTable> TreeTables { get; init; } = Array.Empty<DiagnosticTreeTable>();

    public IReadOnlyList<DiagnosticChart> Charts { get; init; } = Array.Empty<DiagnosticChart>();

    public IReadOnlyList<DiagnosticRecommendation> Recommendations { get; init; } = Array.Empty<DiagnosticRecommendation>();

    public string TechnicalDetails { get; init; } = string.Empty;
}

/// <summary>
/// Value is kept as text with Unit held separately, and Severity falls back to Info when the caller
/// omits it.
/// </summary>
public sealed record DiagnosticMetric(string Label, string Value, string? Unit = null,
    DiagnosticSeverity Severity = DiagnosticSeverity.Info, string? Description = null);

public sealed record DiagnosticAlert(DiagnosticSeverity Severity, string Title, string Message);

public sealed record DiagnosticRecommendation(DiagnosticSeverity Severity, string Title, string Action);

/// <summary>
/// Each row is a list of cell strings; nothing here checks that a row has as many cells as Columns.
/// </summary>
public sealed record DiagnosticTable(
    string Title,
    IReadOnlyList<string> Columns,
    IReadOnlyList<IReadOnlyList<string>> Rows);

/// <summary>
/// Left unset, the last three parameters give an unlimited table with an empty action id and the
/// fixed default label.
/// </summary>
public sealed record DiagnosticTreeTable(
    string Title,
    IReadOnlyList<string> Columns,
    IReadOnlyList<DiagnosticTreeNode> Nodes,
    bool IsLimited = false,
    string FullDisplayActionId = "",
    string FullDisplayActionLabel = "Tout afficher");
