using System.Collections.Generic;

namespace SoldaRen.Abstractions;

/// <summary>
/// Pojedynczy punkt na wykresie diagnostycznym.
/// </summary>
public sealed record DiagnosticChartPoint(string Label, double Value);

/// <summary>
/// Prosty wykres zwracany przez modul.
/// </summary>
public sealed record DiagnosticChart(
    string Title,
    IReadOnlyList<DiagnosticChartPoint> Points,
    string XLabel = "",
    string YLabel = "");
