namespace BraveTor.Tests;

/// <summary>
/// The built launcher (BraveTorLauncher), run from an install folder with HOME in a sandbox. A shell script named
/// BraveTor.exe plays the client, which cannot run here.
/// </summary>
[Collection(nameof(Sandbox))]
public class LauncherTests
{
    // Start BraveTor.exe from the launcher's own folder and wait for it; APP NOT FOUND without it; one log file a day.
    [Fact]
    public void StartsClientFromOwnFolderAndWaits_LogsAppNotFoundWithoutIt()
    {
        using Sandbox box = new Sandbox();
        box.Install("BraveTorLauncher");
        string launcher = Path.Combine(box.InstallDir, "BraveTorLauncher");

        box.Run(launcher);
        box.AssertLogged("=== LAUNCHER START ===", "APP NOT FOUND : " + Path.Combine(box.InstallDir, "BraveTor.exe"));

        Sandbox.WriteScript(Path.Combine(box.InstallDir, "BraveTor.exe"), "sleep 1; pwd > started");
        box.Run(launcher);

        Assert.Equal(box.InstallDir, File.ReadAllText(Path.Combine(box.InstallDir, "started")).Trim());
        box.AssertLogged("APP NOT FOUND", "APP STARTED", "APP EXITED", "UPDATE FLAG NOT FOUND", "=== LAUNCHER END ===");
        Assert.Matches(@"^updater_\d{4}-\d\d-\d\d\.log$", Path.GetFileName(Assert.Single(Directory.GetFiles(box.LogDir))));
        Assert.Matches(@"^(\[\d\d:\d\d:\d\d\] [^\n]+\n)+$", box.Log);
    }

    // A staged update up to the elevated start of the updater, which throws on Linux (Win32Exception 1155) before the flag is deleted.
    [Fact]
    public void VerifiesAndCopiesStagedUpdater_ThenStartsIt()
    {
        using Sandbox box = StageUpdate(["BraveTorUpdater.exe", "BraveTorUpdater.dll"], ["BraveTorUpdater.exe", "BraveTorUpdater.dll"]);
        File.WriteAllText(Path.Combine(box.Root, "staging", "BraveTor.dll"), "new client");

        box.Run(Path.Combine(box.InstallDir, "BraveTorLauncher"));

        foreach (string name in new[] { "BraveTorUpdater.exe", "BraveTorUpdater.dll" })
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(box.Root, "staging", name)), File.ReadAllBytes(Path.Combine(box.InstallDir, name)));
        }
        Assert.False(File.Exists(Path.Combine(box.InstallDir, "BraveTor.dll")));
        box.AssertLogged(
            "APP EXITED",
            "UPDATE REQUEST DETECTED",
            "STAGED UPDATER VERIFY OK",
            "REPLACE UPDATER COMPLETE",
            "INSTALLED UPDATER VERIFY OK",
            "START UPDATER : " + Path.Combine(box.InstallDir, "BraveTorUpdater.exe"),
            "System.ComponentModel.Win32Exception");
        Assert.True(File.Exists(Path.Combine(box.AppData, "update.flag")));
    }

    // A staged update: each failure deletes the flag, logs why and starts no updater.
    [Theory]
    [InlineData("staging missing", "STAGING PATH NOT FOUND : ")]
    [InlineData("version.json fetch fails", "FETCH VERSION.JSON FAILED : ")]
    [InlineData("no updater served", "EXPECTED UPDATER HASH UNAVAILABLE - ABORT UPDATE")]
    [InlineData("staged dll differs", "UPDATER DLL HASH MISMATCH : ")]
    [InlineData("no exe staged or served", "UPDATER NOT FOUND : ")]
    public void EachFailureDeletesFlagAndLogsWhy(string failure, string expected)
    {
        string[] staged = failure == "no exe staged or served" ? ["BraveTorUpdater.dll"] : ["BraveTorUpdater.exe", "BraveTorUpdater.dll"];
        string[] served = failure == "no updater served" ? [] : staged;
        using Sandbox box = StageUpdate(staged, served);
        string staging = Path.Combine(box.Root, "staging");

        if (failure == "staging missing")
        {
            Directory.Delete(staging, true);
        }
        else if (failure == "version.json fetch fails")
        {
            box.Env["BRAVETOR_UPDATE_URL"] = box.Env["BRAVETOR_UPDATE_URL"].Replace("/update/", "/missing/");
        }
        else if (failure == "staged dll differs")
        {
            File.AppendAllText(Path.Combine(staging, "BraveTorUpdater.dll"), "changed");
        }

        box.Run(Path.Combine(box.InstallDir, "BraveTorLauncher"));

        box.AssertLogged("UPDATE REQUEST DETECTED", expected, "=== LAUNCHER END ===");
        Assert.DoesNotContain("START UPDATER", box.Log);
        Assert.False(File.Exists(Path.Combine(box.AppData, "update.flag")));
    }

    /// <summary>
    /// An installed launcher whose client leaves update.flag naming ROOT/staging, which holds the built updater's
    /// files named in staged; the update stand-in serves ROOT/server with those named in served.
    /// </summary>
    private static Sandbox StageUpdate(string[] staged, string[] served)
    {
        Sandbox box = new Sandbox();
        box.Install("BraveTorLauncher");
        string staging = Path.Combine(box.Root, "staging");
        string server = Path.Combine(box.Root, "server");
        Directory.CreateDirectory(staging);
        Directory.CreateDirectory(server);

        foreach (string name in staged)
        {
            // The updater's apphost has no .exe ending on Linux.
            File.Copy(Sandbox.BuiltFile("BraveTorUpdater", name == "BraveTorUpdater.exe" ? "BraveTorUpdater" : name), Path.Combine(staging, name));
        }
        foreach (string name in served)
        {
            File.Copy(Path.Combine(staging, name), Path.Combine(server, name));
        }

        Sandbox.WriteScript(
            Path.Combine(box.InstallDir, "BraveTor.exe"),
            "printf %s '" + staging + "' > \"$HOME/.local/share/BraveTor/update.flag\"");
        box.Env["BRAVETOR_UPDATE_URL"] = box.ServeUpdates(server);
        return box;
    }
}
