/*
 * Receives log messages tagged with a severity; the details text is optional and defaults to null.
 */
namespace SoldaRen.Abstractions;

public interface ILogSink
{
    void Write(DiagnosticSeverity severity, string message, string? details = null);
}
