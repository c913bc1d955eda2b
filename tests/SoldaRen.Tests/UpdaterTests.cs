/*
 * Integration tests for the updater. They load the SoldaRen.Updater assembly and invoke its entry
 * point in-process with command-line arguments, then check the exit code and the files left in a
 * temporary tree. Each test instance gets its own root, deleted in Dispose. WritePlan puts "ROOT"
 * paths inside that root. The expected exit codes are 2 for no usable plan, 1 for a failure (with
 * updater-error.log written beside the plan) and 0 for success.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;

namespace SoldaRen.Tests;

/// <summary>
/// Drives the updater through its real entry point with the arguments its users pass.
/// </summary>
public sealed class UpdaterTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("soldaren-updater-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// The argument array is wrapped as the single parameter of Main, and the boxed int return
    /// value is the exit code.
    /// </summary>
    private static int RunUpdater(params string[] args) =>
        (int)Assembly.Load("SoldaRen.Updater").EntryPoint!.Invoke(null, [args])!;

    private string Write(string relative, string content)
    {
        string path = Path.Combine(_root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// A plain text replace, so every "ROOT" in the JSON becomes the absolute temporary root.
    /// </summary>
    private string WritePlan(string json) => Write("plan.json", json.Replace("ROOT", _root));

    [Fact]
    public void NoUsablePlanFileExitsWith2()
    {
        // Both no arguments at all and a plan path that does not exist are expected to give 2.
        Assert.Equal(2, RunUpdater());
        Assert.Equal(2, RunUpdater("--plan", Path.Combine(_root, "missing.json")));
    }

    [Fact]
    public void PlanRunUnpacksApplicationInstallsModulesAndRestarts()
    {
        // The package also holds logs, data/update-cache and updater entries, which the assertions
        // below expect not to be copied into the target.
        foreach (string part in new[] { "app.txt", "bin/lib.txt", "logs/old.log", "data/update-cache/c.bin", "updater/u.txt" })
        {
            Write(Path.Combine("package", part), "new " + part);
        }
        ZipFile.CreateFromDirectory(Path.Combine(_root, "package"), Path.Combine(_root, "app.zip"));
        // The existing "old" content is expected to be overwritten by the unpacked file.
        Write("app/app.txt", "old");
        Write("mymod-1.1.zip", "module");
        // Installed module folders are named id-version. Only mymod-1.0 is expected to be removed;
        // notmymod-2.0 and mymod-tools-1.0 merely contain or start with "mymod" and must stay.
        Write("app/mods/_installed/mymod-1.0/m.dll", "old module");
        Write("app/mods/_installed/other-2.0/o.dll", "other module");
        Write("app/mods/_installed/notmymod-2.0/n.dll", "other module");
        Write("app/mods/_installed/mymod-tools-1.0/t.dll", "other module");
        // The script touches "restarted" in its working directory, and the test looks for it in
        // the app folder.
        string restart = Write("app/start.sh", "#!/bin/sh\ntouch restarted\n");
        // The script must be executable to be started; SetUnixFileMode only works on Unix-like
        // systems.
        File.SetUnixFileMode(restart, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // "TargetDirectory" is capitalized while the other keys are camelCase, so the plan relies
        // on property names being read without regard to case. The "gone" package points to a file
        // that does not exist, and the run is still expected to succeed.
        string plan = WritePlan("""
            {
              "TargetDirectory": "ROOT/app",
              "applicationPackagePath": "ROOT/app.zip",
              "restartExecutable": "ROOT/app/start.sh",
              "modulePackages": [
                { "id": "mymod", "version": "1.1", "fileName": "mymod.zip", "localPath": "ROOT/mymod-1.1.zip" },
                { "id": "gone", "version": "1.0", "fileName": "gone.zip", "localPath": "ROOT/gone.zip" }
              ]
            }
            """);

        Assert.Equal(0, RunUpdater("--plan", plan));

        string app = Path.Combine(_root, "app");
        Assert.Equal("new app.txt", File.ReadAllText(Path.Combine(app, "app.txt")));
        Assert.Equal("new bin/lib.txt", File.ReadAllText(Path.Combine(app, "bin", "lib.txt")));
        Assert.False(File.Exists(Path.Combine(app, "logs", "old.log")));
        Assert.False(Directory.Exists(Path.Combine(app, "data", "update-cache")));
        Assert.False(Directory.Exists(Path.Combine(app, "updater")));
        Assert.True(Directory.Exists(Path.Combine(app, "data")));

        Assert.Equal("module", File.ReadAllText(Path.Combine(app, "mods", "mymod.zip")));
        Assert.False(File.Exists(Path.Combine(app, "mods", "gone.zip")));
        Assert.False(Directory.Exists(Path.Combine(app, "mods", "_installed", "mymod-1.0")));
        Assert.True(Directory.Exists(Path.Combine(app, "mods", "_installed", "other-2.0")));
        Assert.True(Directory.Exists(Path.Combine(app, "mods", "_installed", "notmymod-2.0")));
        Assert.True(Directory.Exists(Path.Combine(app, "mods", "_installed", "mymod-tools-1.0")));

        string marker = Path.Combine(app, "restarted");
        // The restart does not finish before the updater returns, so this polls up to 50 times 100
        // ms, about 5 seconds.
        for (int i = 0; i < 50 && !File.Exists(marker); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(File.Exists(marker));
    }

    [Fact]
    public void WaitsForTheGivenProcessToExit()
    {
        using Process sleeper = Process.Start("sleep", "2");
        // A plan with only a target gives the updater nothing to unpack or install, so the exit
        // code depends only on the wait.
        string plan = WritePlan("""{ "targetDirectory": "ROOT/app" }""");

        // The sleep lasts 2 seconds, so HasExited being true right after the call shows the
        // updater blocked until that process ended.
        Assert.Equal(0, RunUpdater("--plan", plan, "--pid", sleeper.Id.ToString()));
        Assert.True(sleeper.HasExited);
    }

    [Theory]
    [InlineData("{ not json", "JsonException")]
    [InlineData("null", "InvalidOperationException")]
    public void UnreadablePlanExitsWith1AndLogsBesideThePlan(string content, string exception)
    {
        // Malformed JSON and a literal null plan both give 1. The exception type name is expected
        // in updater-error.log in the plan's folder.
        Assert.Equal(1, RunUpdater("--plan", WritePlan(content)));
        Assert.Contains(exception, File.ReadAllText(Path.Combine(_root, "updater-error.log")));
    }

    [Fact]
    public void FailedUnpackExitsWith1AndLeavesNoExtractionFolder()
    {
        // Counting subfolders of the shared SoldaRenUpdate temp folder before and after shows
        // whether the failed run left its extraction folder behind.
        string extractions = Path.Combine(Path.GetTempPath(), "SoldaRenUpdate");
        Directory.CreateDirectory(extractions);
        int before = Directory.GetDirectories(extractions).Length;
        // The file has a .zip name but no zip data, so opening it as an archive throws
        // InvalidDataException.
        Write("app.zip", "not a zip");
        string plan = WritePlan("""{ "targetDirectory": "ROOT/app", "applicationPackagePath": "ROOT/app.zip" }""");

        Assert.Equal(1, RunUpdater("--plan", plan));
        Assert.Contains("InvalidDataException", File.ReadAllText(Path.Combine(_root, "updater-error.log")));
        Assert.Equal(before, Directory.GetDirectories(extractions).Length);
    }
}
