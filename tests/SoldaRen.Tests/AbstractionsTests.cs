/*
 * Unit tests for two abstractions types. The first checks that ModuleContext.CreateLogFilePath
 * creates the logs folder and builds a file name from a timestamp and a cleaned module id. The
 * second checks that the Ok and Failed factories of ModuleExecutionResult carry every value
 * through and never leave Entries null. A sink that does nothing satisfies the context's Logger.
 */
using SoldaRen.Abstractions;

namespace SoldaRen.Tests;

public sealed class AbstractionsTests
{
    private sealed class NullLogSink : ILogSink
    {
        public void Write(DiagnosticSeverity severity, string message, string? details = null) { }
    }

    [Fact]
    public void CreateLogFilePathMakesLogsFolderAndSafeName()
    {
        // The temporary root is deleted in the finally block, even when an assertion fails.
        string root = Directory.CreateTempSubdirectory("soldaren-context-").FullName;
        try
        {
            ModuleContext context = new()
            {
                ApplicationRoot = root,
                ModsDirectory = Path.Combine(root, "mods"),
                LogsDirectory = Path.Combine(root, "logs"),
                DataDirectory = Path.Combine(root, "data"),
                Logger = new NullLogSink()
            };

            // The id contains a slash. The test expects it to become an underscore, after a stamp
            // of eight digits, a dash and six digits, with the given extension kept.
            string path = context.CreateLogFilePath("disk/health", ".txt");

            // Nothing created the logs folder beforehand, so this checks that the call itself
            // creates it.
            Assert.True(Directory.Exists(context.LogsDirectory));
            Assert.Equal(context.LogsDirectory, Path.GetDirectoryName(path));
            Assert.Matches(@"^\d{8}-\d{6}_disk_health\.txt$", Path.GetFileName(path));
        }
        finally
        {
            Directory.Delete(root, recursive: true);
        }
    }

    [Fact]
    public void OkAndFailedCarryTheRunAndNeverNullEntries()
    {
        DiagnosticReport report = new() { Title = "Disk" };
        DiagnosticLogEntry[] entries = [new(DateTimeOffset.Now, DiagnosticSeverity.Info, "scanned")];

        ModuleExecutionResult ok = ModuleExecutionResult.Ok("fine", "# fine", entries, report);
        Assert.True(ok.Success);
        Assert.Equal("fine", ok.Summary);
        Assert.Equal("# fine", ok.ReportMarkdown);
        Assert.Same(report, ok.StructuredReport);
        Assert.Same(entries, ok.Entries);
        // Called without entries, Ok still returns an empty list, not null.
        Assert.Empty(ModuleExecutionResult.Ok("fine", "# fine").Entries);

        // Passing null entries to Failed also yields an empty list.
        ModuleExecutionResult failed = ModuleExecutionResult.Failed("broken", "# broken", null, report);
        Assert.False(failed.Success);
        Assert.Equal("broken", failed.Summary);
        Assert.Equal("# broken", failed.ReportMarkdown);
        Assert.Same(report, failed.StructuredReport);
        Assert.Empty(failed.Entries);
    }
}
