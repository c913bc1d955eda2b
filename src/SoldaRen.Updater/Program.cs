/*
 * Runs as a separate updater process: it reads a JSON update plan named by --plan, waits for the
 * process given by --pid to end, installs the plan's files into the target folder and then starts
 * the application again. Main runs these steps in that order, so files are copied only after the
 * waited-on process has exited, been killed or given up on. The application zip is unpacked to a
 * temporary folder and copied over the target, except for protected folders. Each module file is
 * copied into mods, and any unpacked folder for that module is removed. Main returns 2 when the
 * plan file is missing, 1 when a step throws and 0 on success.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SoldaRen.Updater;

internal static class Program
{
    private static int Main(string[] args)
    {
        string? planPath = null;
        int? processIdToWaitFor = null;

        // Unknown arguments are ignored, and a flag that is the last argument has no value and is
        // skipped. A --pid whose value does not parse still consumes that value, so
        // WaitForMainApplication falls back to its fixed pause.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].Equals("--plan", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                planPath = args[++i];
            }
            else if (args[i].Equals("--pid", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length && int.TryParse(args[++i], out int pid))
            {
                processIdToWaitFor = pid;
            }
        }

        // This check sits outside the try block, so a missing plan returns 2 without writing an
        // error log.
        if (string.IsNullOrWhiteSpace(planPath) || !File.Exists(planPath))
        {
            return 2;
        }

        try
        {
            UpdaterPlan plan = JsonSerializer.Deserialize<UpdaterPlan>(File.ReadAllText(planPath), JsonOptions())
                ?? throw new InvalidOperationException("Plan de mise à jour invalide.");

            Directory.CreateDirectory(Path.Combine(plan.TargetDirectory, "logs"));
            WaitForMainApplication(processIdToWaitFor);
            ApplyPlan(plan);
            RestartApplication(plan);
            return 0;
        }
        catch (Exception ex)
        {
            WriteErrorLog(planPath, ex);
            return 1;
        }
    }

    /// <summary>
    /// Without a pid it pauses 1.2 s. With one it waits up to 30 s, then kills the whole process
    /// tree and waits up to 10 s more. If the lookup fails, for example because the process has
    /// already exited, it falls back to the 1.2 s pause.
    /// </summary>
    private static void WaitForMainApplication(int? pid)
    {
        if (!pid.HasValue)
        {
            Thread.Sleep(1200);
            return;
        }

        try
        {
            Process process = Process.GetProcessById(pid.Value);
            if (!process.WaitForExit(30000))
            {
                process.Kill(entireProcessTree: true);
                process.WaitForExit(10000);
            }
        }
        catch
        {
            Thread.Sleep(1200);
        }
    }

    private static void ApplyPlan(UpdaterPlan plan)
    {
        Directory.CreateDirectory(plan.TargetDirectory);
        Directory.CreateDirectory(Path.Combine(plan.TargetDirectory, "mods"));
        Directory.CreateDirectory(Path.Combine(plan.TargetDirectory, "logs"));
        Directory.CreateDirectory(Path.Combine(plan.TargetDirectory, "data"));

        // A blank or missing package path skips the application step without an error, and only
        // module packages are applied.
        if (!string.IsNullOrWhiteSpace(plan.ApplicationPackagePath) && File.Exists(plan.ApplicationPackagePath))
        {
            // The "N" format gives a folder name of 32 hex digits with no hyphens. Each run gets
            // its own folder, and the finally block deletes it even when extraction or copying
            // throws.
            string extraction = Path.Combine(Path.GetTempPath(), "SoldaRenUpdate", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(extraction);
            try
            {
                ZipFile.ExtractToDirectory(plan.ApplicationPackagePath, extraction, overwriteFiles: true);
                CopyDirectory(extraction, plan.TargetDirectory);
            }
            finally
            {
                TryDeleteDirectory(extraction);
            }
        }

        foreach (UpdaterModulePackage package in plan.ModulePackages)
        {
            // Entries whose local file is absent are skipped, not reported.
            if (string.IsNullOrWhiteSpace(package.LocalPath) || !File.Exists(package.LocalPath))
            {
                continue;
            }

            string targetPath = Path.Combine(plan.TargetDirectory, "mods", package.FileName);
            File.Copy(package.LocalPath, targetPath, overwrite: true);
            // Runs after the copy, so any folder under mods/_installed matching this module id is
            // removed.
            CleanInstalledModule(plan.TargetDirectory, package.Id);
        }
    }

    /// <summary>
    /// Directories are created in a first pass so that empty folders also appear in the target.
    /// Files in the target that the source lacks are left in place.
    /// </summary>
    private static void CopyDirectory(string sourceDirectory, string targetDirectory)
    {
        foreach (string directory in Directory.EnumerateDirectories(sourceDirectory, "*", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(sourceDirectory, directory);
            if (ShouldSkip(relative))
            {
                continue;
            }

            Directory.CreateDirectory(Path.Combine(targetDirectory, relative));
        }

        foreach (string file in Directory.EnumerateFiles(sourceDirectory, "*", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(sourceDirectory, file);
            if (ShouldSkip(relative))
            {
                continue;
            }

            string target = Path.Combine(targetDirectory, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, overwrite: true);
        }
    }

    /// <summary>
    /// Backslashes are made forward slashes, so "logs\app.txt" becomes "logs/app.txt" and is
    /// skipped together with its whole subtree. "logsold/x" is copied, because a match needs the
    /// exact name or that name followed by "/".
    /// </summary>
    private static bool ShouldSkip(string relativePath)
    {
        string normalized = relativePath.Replace('\\', '/').TrimStart('/');
        return normalized.Equals("logs", StringComparison.OrdinalIgnoreCase)
            || normalized.StartsWith("logs/", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("data/update-cache", StringComparison.OrdinalIgnoreCase)
            || normalized.StartsWith("data/update-cache/", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("updater", StringComparison.OrdinalIgnoreCase)
            || normalized.StartsWith("updater/", StringComparison.OrdinalIgnoreCase);
    }

    private static void CleanInstalledModule(string applicationRoot, string moduleId)
    {
        if (string.IsNullOrWhiteSpace(moduleId))
        {
            return;
        }

        // Only the direct children of mods/_installed are checked, not deeper folders.
        string installedRoot = Path.Combine(applicationRoot, "mods", "_installed");
        if (!Directory.Exists(installedRoot))
        {
            return;
        }

        foreach (string directory in Directory.EnumerateDirectories(installedRoot))
        {
            // An installed folder is named "<id>" or "<id>-<version>", so an id of "ui" clears
            // "ui-1.0" but neither "guide-1.0" nor "ui-tools-1.0".
            if (Regex.IsMatch(Path.GetFileName(directory), $@"^{Regex.Escape(moduleId)}(-\d.*)?$", RegexOptions.IgnoreCase))
            {
                TryDeleteDirectory(directory);
            }
        }
    }

    private static void RestartApplication(UpdaterPlan plan)
    {
        if (string.IsNullOrWhiteSpace(plan.RestartExecutable) || !File.Exists(plan.RestartExecutable))
        {
            return;
        }

        // UseShellExecute must be true for the "runas" verb to take effect.
        ProcessStartInfo info = new()
        {
            FileName = plan.RestartExecutable,
            WorkingDirectory = Path.GetDirectoryName(plan.RestartExecutable) ?? plan.TargetDirectory,
            UseShellExecute = true
        };

        // Elevation is requested only when the plan asks for it and this process is not already an
        // administrator.
        if (plan.RestartElevated && !IsElevated())
        {
            info.Verb = "runas";
        }

        // The started process is not waited on; Main returns 0 right after.
        Process.Start(info);
    }

    /// <summary>
    /// Any failure counts as not elevated, for example where WindowsIdentity is not supported.
    /// </summary>
    private static bool IsElevated()
    {
        try
        {
            using WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Errors are swallowed, so a locked folder stays behind without stopping the update.
    /// </summary>
    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The log goes beside the plan file and replaces any earlier log. If writing it fails, Main
    /// still returns 1.
    /// </summary>
    private static void WriteErrorLog(string planPath, Exception ex)
    {
        try
        {
            string root = Path.GetDirectoryName(planPath) ?? AppContext.BaseDirectory;
            File.WriteAllText(Path.Combine(root, "updater-error.log"), ex.ToString());
        }
        catch
        {
        }
    }

    /// <summary>
    /// Case-insensitive matching lets camelCase JSON keys fill the PascalCase properties. A new
    /// options instance is built on each call.
    /// </summary>
    private static JsonSerializerOptions JsonOptions() => new()
    {
        PropertyNameCaseInsensitive = true,
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}

/// <summary>
/// JSON fields that are absent keep these defaults: empty strings, an empty module list and false.
/// </summary>
internal sealed class UpdaterPlan
{
    public string TargetDirectory { get; set; } = string.Empty;
    public string ApplicationPackagePath { get; set; } = string.Empty;
    public List<UpdaterModulePackage> ModulePackages { get; set; } = new();
    public string RestartExecutable { get; set; } = string.Empty;
    public bool RestartElevated { get; set; }
    public DateTime CreatedAtUtc { get; set; }
}

/// <summary>
/// Id selects which unpacked folders are cleared, FileName is the name under mods, and LocalPath is
/// the file copied there.
/// </summary>
internal sealed class UpdaterModulePackage
{
    public string Id { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string LocalPath { get; set; } = string.Empty;
}
