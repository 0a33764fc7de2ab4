using System.Diagnostics;
using System.Security.Cryptography;
using Xunit;

namespace Mecha.Tests;

// Mecha's scan as its users run it, through stubs/run in a fresh folder; one class, as the server stand-in takes one port.
public class ScanTests : IDisposable
{
    const string Key = "test-key";
    static readonly string Root = FindRoot(AppContext.BaseDirectory);
    readonly string work = Directory.CreateTempSubdirectory("mecha-").FullName;
    readonly string samples;

    public ScanTests()
    {
        samples = Directory.CreateDirectory(Path.Combine(work, "samples")).FullName;
    }

    public void Dispose() => Directory.Delete(work, true);

    /// <summary>
    /// Walks up one parent at a time from the build output folder until a folder holding stubs/run
    /// is found.
    /// </summary>
    static string FindRoot(string dir) =>
        File.Exists(Path.Combine(dir, "stubs", "run")) ? dir : FindRoot(Path.GetDirectoryName(dir)!);

    // Writes an executed file of random bytes, under this name in the samples too where it is known.
    (string Path, byte[] Content) Executed(string name, string? sample = null)
    {
        // Random bytes give each file its own SHA1, so only a copy placed in samples can match on
        // the server.
        byte[] content = RandomNumberGenerator.GetBytes(1000);
        string path = Path.Combine(work, name);
        File.WriteAllBytes(path, content);
        if (sample != null)
        {
            File.WriteAllBytes(Path.Combine(samples, sample), content);
        }
        return (path, content);
    }

    static string Sha1(byte[] content) => Convert.ToHexStringLower(SHA1.HashData(content));

    (int Code, string Output, string ResTxt) Run(string typed, params string[] executed)
    {
        string hive = Path.Combine(work, "hive.txt"), folder = Directory.CreateDirectory(Path.Combine(work, "run")).FullName;
        File.WriteAllLines(hive, executed);
        var start = new ProcessStartInfo("bash", [Path.Combine(Root, "stubs", "run"), hive, samples, Key])
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var mecha = Process.Start(start)!;
        mecha.StandardInput.WriteLine(typed);
        // Reading all output before waiting keeps Mecha from blocking on a full output pipe.
        string output = mecha.StandardOutput.ReadToEnd();
        mecha.WaitForExit();
        // On a non-Windows machine this Windows-style path is not rooted and has no separator, so
        // it names one folder under the run folder.
        string res = Path.Combine(folder, $@"C:\Users\{Environment.UserName}\Mecha", "res.txt");
        return (mecha.ExitCode, output, File.Exists(res) ? File.ReadAllText(res) : "");
    }

    [Fact]
    public void ReportsOnlyTheKnownFilesExecutedSinceBoot()
    {
        var evil = Executed("evil.exe", "dropper.bin");
        var comma = Executed("evil, 2.exe", "dropper2.bin");
        var clean = Executed("clean.exe");
        var old = Executed("old.exe", "old-dropper.bin");
        // Its sample is known, but this write time long before boot must keep the file out of the
        // report.
        File.SetLastWriteTime(old.Path, new DateTime(2001, 1, 1));

        var (code, output, res) = Run(Key, evil.Path, comma.Path, clean.Path, old.Path);

        Assert.Equal(0, code);
        Assert.Contains($"[+] SHA1: {Sha1(evil.Content)}", res);
        Assert.Contains($"[+] FullPath: {evil.Path}", res);
        Assert.Contains("[+] Name: evil.exe", res);
        Assert.Contains("[+] Names: dropper.bin", res);
        Assert.Contains($"[+] Scan URL: https://www.virustotal.com/gui/file/{Convert.ToHexStringLower(SHA256.HashData(evil.Content))}/detection", res);
        Assert.Contains($"[+] FullPath: {comma.Path}{Environment.NewLine}[+] Name: evil, 2.exe", res);
        Assert.DoesNotContain(Sha1(clean.Content), res);
        Assert.DoesNotContain(Sha1(old.Content), res);
        Assert.Contains(res, output);
    }

    [Fact]
    public void EnterKeepsTheBuiltInKeyWhoseRefusalReportsNothing()
    {
        var evil = Executed("evil.exe", "dropper.bin");

        var (code, output, res) = Run("", evil.Path);

        Assert.Equal(0, code);
        Assert.Contains("wait until i scan", output);
        Assert.Equal("", res);
    }

    [Fact]
    public void AnEmptyHiveFindsNothing()
    {
        var (code, output, res) = Run(Key);

        Assert.Equal(0, code);
        Assert.Contains("no encontré nada pa", output);
        Assert.Equal("", res);
    }
}
