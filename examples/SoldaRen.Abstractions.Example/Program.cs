/*
 * Runs a folder-scan diagnostic module from the command line and saves its report. Main builds a
 * ModuleContext whose one input comes from the first argument or from the input's default, runs
 * the module's first action, writes the returned markdown to a path the context creates, and maps
 * success to exit code 0 or 1. FolderScanModule walks every file under the folder, groups file
 * counts and byte totals by extension without regard to case, and returns both a structured report
 * and markdown. Each log line goes to the context's sink, here the console sink, and is also kept
 * in a list that the result and the markdown log section are built from.
 */
using SoldaRen.Abstractions;

namespace SoldaRen.Abstractions.Example;

/// <summary>
/// Example module: counts the files and bytes of a folder by extension, subfolders included.
/// </summary>
public sealed class FolderScanModule : IDiagnosticModule, IModuleInputProvider
{
    public ModuleDefinition Definition { get; } =
        new("folder-scan", "Folder scan", "Files", "Counts files and bytes by extension.", "folder");

    public IReadOnlyList<ModuleActionDefinition> Actions { get; } =
        [new("scan", "Scan", "Counts the files of the folder and its subfolders.")];

    /// <summary>
    /// The key "path" must match the key ExecuteAsync reads; Main takes the key from this
    /// definition rather than repeating it.
    /// </summary>
    public IReadOnlyList<ModuleInputDefinition> InputDefinitions { get; } =
        [new("path", "Folder", "/path/to/folder", DefaultValue: ".", IsRequired: true)];

    public Task<ModuleExecutionResult> ExecuteAsync(string actionId, ModuleContext context, CancellationToken cancellationToken)
    {
        List<DiagnosticLogEntry> entries = new();
        // Logging to both places makes the returned entries match what the sink showed live. The
        // markdown log section reads this list, so it only holds lines logged before the markdown
        // is built: the scanning line and the summary.
        void Log(DiagnosticSeverity severity, string message, string? details = null)
        {
            context.Logger.Write(severity, message, details);
            entries.Add(new DiagnosticLogEntry(DateTimeOffset.Now, severity, message, details));
        }

        // A missing key becomes an empty string, so it falls into the failure branch below instead
        // of throwing.
        string path = context.Inputs.TryGetValue("path", out string? value) ? value : string.Empty;
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
        {
            string why = string.IsNullOrWhiteSpace(path) ? "No folder was given." : $"Folder not found: {path}";
            Log(DiagnosticSeverity.Error, why);
            // The failed result is returned before any file is enumerated; its markdown holds only
            // the heading and the reason.
            return Task.FromResult(ModuleExecutionResult.Failed(why, $"# Folder scan\n\n{why}\n", entries));
        }

        Log(DiagnosticSeverity.Info, $"Scanning {Path.GetFullPath(path)}");
        // With OrdinalIgnoreCase, "TXT" and "txt" share one bucket, and the key keeps the spelling
        // of the first file seen with that extension.
        Dictionary<string, (int Files, long Bytes)> byExtension = new(StringComparer.OrdinalIgnoreCase);
        foreach (string file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
        {
            // Checked once per file, so a cancel ends the walk with OperationCanceledException
            // instead of returning partial counts.
            cancellationToken.ThrowIfCancellationRequested();
            // For example, "a/report.tar.gz" gives "gz". A name with no extension gives an empty
            // string, which is then grouped as "(none)".
            string extension = Path.GetExtension(file).TrimStart('.');
            extension = extension.Length == 0 ? "(none)" : extension;
            (int files, long bytes) = byExtension.GetValueOrDefault(extension);
            byExtension[extension] = (files + 1, bytes + new FileInfo(file).Length);
        }

        // In an empty folder, both totals and the extension count are 0, and the run still reports
        // Success.
        int totalFiles = byExtension.Values.Sum(v => v.Files);
        long totalBytes = byExtension.Values.Sum(v => v.Bytes);
        string summary = $"{totalFiles} files, {totalBytes} bytes, {byExtension.Count} extensions.";
        Log(DiagnosticSeverity.Success, summary);

        // Rows are ordered by total bytes, largest first. Each row holds the same three cells as
        // the table headers and as the markdown table below.
        List<IReadOnlyList<string>> rows = byExtension.OrderByDescending(p => p.Value.Bytes)
            .Select(p => (IReadOnlyList<string>)[p.Key, p.Value.Files.ToString(), p.Value.Bytes.ToString()])
            .ToList();
        DiagnosticReport report = new()
        {
            OverallSeverity = DiagnosticSeverity.Success,
            Title = "Folder scan",
            Summary = summary,
            Metrics = [new("Files", totalFiles.ToString()), new("Size", totalBytes.ToString(), "bytes"),
                new("Extensions", byExtension.Count.ToString())],
            Tables = [new DiagnosticTable("By extension", ["Extension", "Files", "Bytes"], rows)]
        };

        string markdown = $"# Folder scan\n\n{summary}\n\n| Extension | Files | Bytes |\n|---|---|---|\n"
            + string.Concat(rows.Select(r => $"| {string.Join(" | ", r)} |\n"))
            + "\n## Log\n\n" + string.Concat(entries.Select(e => $"- {e.Timestamp:HH:mm:ss} {e.Severity}: {e.Message}\n"));
        return Task.FromResult(ModuleExecutionResult.Ok(summary, markdown, entries, report));
    }
}

/// <summary>
/// Prints each message with its severity, and the details when there are any.
/// </summary>
public sealed class ConsoleLogSink : ILogSink
{
    /// <summary>
    /// Details go on a second, indented line and are skipped when null.
    /// </summary>
    public void Write(DiagnosticSeverity severity, string message, string? details = null)
    {
        Console.WriteLine($"[{severity}] {message}");
        if (details is not null)
        {
            Console.WriteLine($"    {details}");
        }
    }
}

internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        FolderScanModule module = new();
        string root = Directory.GetCurrentDirectory();
        // The key of the first declared input names the folder argument in the inputs dictionary.
        ModuleInputDefinition input = module.InputDefinitions[0];
        ModuleContext context = new()
        {
            ApplicationRoot = root,
            ModsDirectory = Path.Combine(root, "mods"),
            LogsDirectory = Path.Combine(root, "logs"),
            DataDirectory = Path.Combine(root, "data"),
            Logger = new ConsoleLogSink(),
            Inputs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                [input.Key] = args.Length > 0 ? args[0] : input.DefaultValue
            }
        };

        // Runs the first declared action, "scan", with no cancellation.
        ModuleExecutionResult result = await module.ExecuteAsync(module.Actions[0].Id, context, CancellationToken.None);
        string reportPath = context.CreateLogFilePath(module.Definition.Id);
        await File.WriteAllTextAsync(reportPath, result.ReportMarkdown);
        Console.WriteLine(result.Summary);
        Console.WriteLine($"Report: {reportPath}");
        // A missing or empty folder yields a failed result and exit code 1; the report is still
        // written first.
        return result.Success ? 0 : 1;
    }
}
