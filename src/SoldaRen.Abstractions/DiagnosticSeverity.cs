/*
 * Ranks severity from Info to Critical; the declaration order gives them the underlying values 0
 * through 4.
 */
namespace SoldaRen.Abstractions;

public enum DiagnosticSeverity
{
    Info,
    Success,
    Warning,
    Error,
    Critical
}
