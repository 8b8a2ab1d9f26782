/*
 * Tests an updater by building a temporary application folder from the net48 build output, a stub
 * executable, a zip package and an update.json record, running Update.exe under Mono, then
 * inspecting the folder; Started polls for a marker file afterwards.
 */
using System.Diagnostics;
using System.IO.Compression;
using Xunit;

public class UpdateTests
{
    // Runs the built Update.exe under Mono in a new application folder.
    static string Run(string updated)
    {
        string app = Directory.CreateTempSubdirectory().FullName + "/app/";
        // Maps this test's output folder onto the matching src build, for example
        // tests/bin/Debug/net10.0/ becomes src/bin/Debug/net48/.
        string built = AppContext.BaseDirectory.Replace("tests/bin", "src/bin").Replace("net10.0", "net48");
        Directory.CreateDirectory(app + "update");
        foreach (string file in Directory.GetFiles(built).Append(built + "../../../../stubs/TiKu.exe"))
            File.Copy(file, app + Path.GetFileName(file));
        using (ZipArchive zip = ZipFile.Open(app + "update/pkg.zip", ZipArchiveMode.Create))
            foreach (string name in new[] { "a.txt", "sub/b.txt", "../out.txt" })
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    writer.Write(name);
        File.WriteAllText(app + "update/update.json", "{\"TiKu\":{\"zipFile\":\"pkg.zip\",\"updated\":\"" + updated + "\"}}");
        ProcessStartInfo start = new ProcessStartInfo("mono", "Update.exe") { WorkingDirectory = app };
        start.Environment["MONO_IOMAP"] = "all";
        Process.Start(start)!.WaitForExit();
        return app;
    }

    static bool Started(string app)
    {
        // Polls at most 30 times, 100 ms apart (about three seconds), since the file may appear
        // after Update.exe exits.
        for (int i = 0; i < 30 && !File.Exists(app + "started"); i++)
            Thread.Sleep(100);
        return File.Exists(app + "started");
    }

    [Fact]
    public void PendingUpdateIsAppliedAndTiKuStarted()
    {
        string app = Run("0");
        Assert.Equal("a.txt", File.ReadAllText(app + "a.txt"));
        Assert.Equal("sub/b.txt", File.ReadAllText(app + "sub/b.txt"));
        Assert.False(File.Exists(app + "../out.txt") || File.Exists(app + "out.txt"));
        Assert.False(File.Exists(app + "update/pkg.zip"));
        // The "0" passed to Run must be rewritten as the number 1.
        Assert.Contains("\"updated\":1", File.ReadAllText(app + "update/update.json"));
        Assert.True(Started(app));
    }

    [Fact]
    public void AppliedUpdateLeavesEverythingAlone()
    {
        string app = Run("1");
        Assert.False(File.Exists(app + "a.txt"));
        Assert.True(File.Exists(app + "update/pkg.zip"));
        Assert.False(Started(app));
    }
}
