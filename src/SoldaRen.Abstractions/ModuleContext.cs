using System;
using System.Collections.Generic;
using System.IO;

namespace SoldaRen.Abstractions;

/// <summary>
/// Represents module context.
/// <para>Contract details:</para>
/// <para>- receives a scoped context prepared for a single module execution</para>
/// <para>- exposes paths and services needed by the module to run</para>
/// <para>- can differentiate behavior when the process has elevated privileges</para>
/// </summary>
public sealed class ModuleContext
{
    public required string ApplicationRoot { get; init; }

    public required string ModsDirectory { get; init; }

    public required string LogsDirectory { get; init; }

    public required string DataDirectory { get; init; }

    public required ILogSink Logger { get; init; }

    public bool IsAdministrator { get; init; }

    public IReadOnlyDictionary<string, string> Inputs { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public string CreateLogFilePath(string moduleId, string extension = "md")
    {
        // Creates the logs folder if absent, so callers can write to the returned path at once.
        Directory.CreateDirectory(LogsDirectory);

        // Invalid file-name characters are dropped and the remaining pieces joined with
        // underscores, so "a/b:c" becomes "a_b_c"; an id made only of invalid characters yields an
        // empty segment.
        var safeModuleId = string.Join("_", moduleId.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
        var safeExtension = extension.TrimStart('.');
        // The name uses local time to the second, so two calls for one module within the same
        // second return the same path.
        return Path.Combine(LogsDirectory, $"{DateTime.Now:yyyyMMdd-HHmmss}_{safeModuleId}.{safeExtension}");
    }
}
