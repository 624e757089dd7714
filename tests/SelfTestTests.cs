/*
 * Runs the built Example.dll in self-test mode as a child dotnet process inside a fresh temp
 * folder, optionally seeding a plugin config file. The tests then check the exit code and the
 * line-based report the run writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests;

public class SelfTestTests
{
    /// <summary>
    /// A null config writes no config file, so defaults apply. The report comes back null when no
    /// report file was written.
    /// </summary>
    private static (int code, string[] report) RunSelfTest(string config, string reportName = "report.txt")
    {
        string folder = Directory.CreateTempSubdirectory("bazooka-selftest").FullName;
        if (config != null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(folder, "BepInEx", "config", RepoBazooka.Plugin.Id + ".cfg"), config);
        }
        string report = Path.Combine(folder, reportName);
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--bazooka-selftest", "--bazooka-report", report })
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        // Reading stdout to the end before waiting keeps the child from blocking on a full
        // redirected pipe.
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, File.Exists(report) ? File.ReadAllLines(report) : null);
    }

    [Fact]
    public void SelfTestPassesEveryCheck()
    {
        var (code, report) = RunSelfTest(null);
        Assert.Equal(0, code);
        Assert.DoesNotContain(report, l => l.StartsWith("FAIL:"));
        // The last line must start with the PASS count; for example, 12 PASS lines require
        // "RESULT: 12 passed;".
        Assert.StartsWith($"RESULT: {report.Count(l => l.StartsWith("PASS:"))} passed;", report.Last());
    }

    [Fact]
    public void SelfTestEndsWithOneOnAFailure()
    {
        // Turning friendly fire on in the config should make the default-off check fail.
        var (code, report) = RunSelfTest("[FriendlyFire]\nEnableFriendlyFire = true\n");
        Assert.Equal(1, code);
        Assert.Contains(report, l => l.StartsWith("FAIL:") && l.Contains("Friendly fire and self damage default OFF"));
        // A report that can't be written is a failure too, not an unhandled crash.
        Assert.Equal(1, RunSelfTest(null, Path.Combine("missing", "report.txt")).code);
    }
}
