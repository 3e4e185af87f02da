using System.Diagnostics;

namespace BraveTor.Tests;

/// <summary>
/// The built updater (BraveTorUpdater), lying in the install folder it updates and started with its two arguments
/// (staging folder, install folder) as the launcher starts it, with HOME and TMPDIR in a sandbox.
/// </summary>
[Collection(nameof(Sandbox))]
public class UpdaterTests
{
    // Stop BraveTor, back up, copy the staging tree over the install folder without the launcher's
    // and the updater's own files, clean up and restart BraveTor.exe. The DisplayVersion update runs on Windows only.
    [Fact]
    public void StopsClient_CopiesUpdateOverInstall_CleansUpAndRestartsClient()
    {
        using Sandbox box = new Sandbox();
        box.Install("BraveTorUpdater");
        string staging = Path.Combine(box.AppData, "staging");
        string backup = Path.Combine(box.AppData, "backup");
        byte[] updaterDll = File.ReadAllBytes(Path.Combine(box.InstallDir, "BraveTorUpdater.dll"));
        File.WriteAllText(Path.Combine(box.InstallDir, "BraveTor.dll"), "old client");
        File.WriteAllText(Path.Combine(box.AppData, "update.zip"), "zip");
        Directory.CreateDirectory(backup);
        Sandbox.WriteScript(Path.Combine(staging, "BraveTor.exe"), "pwd > restarted");
        File.WriteAllText(Path.Combine(staging, "BraveTor.dll"), "new client");
        File.WriteAllText(Path.Combine(staging, "BraveTorUpdater.dll"), "new updater");
        File.WriteAllText(Path.Combine(staging, "BraveTorLauncher.dll"), "new launcher");
        Directory.CreateDirectory(Path.Combine(staging, "Resources"));
        File.WriteAllText(Path.Combine(staging, "Resources", "a.txt"), "resource");
        Sandbox.WriteScript(Path.Combine(box.Root, "BraveTor"), "while :; do sleep 0.2; done");
        using Process running = Process.Start(Path.Combine(box.Root, "BraveTor"))!;

        box.Run(Path.Combine(box.InstallDir, "BraveTorUpdater"), staging, box.InstallDir);

        Assert.True(running.WaitForExit(5000));
        Assert.Equal("new client", File.ReadAllText(Path.Combine(box.InstallDir, "BraveTor.dll")));
        Assert.Equal("resource", File.ReadAllText(Path.Combine(box.InstallDir, "Resources", "a.txt")));
        Assert.Equal(updaterDll, File.ReadAllBytes(Path.Combine(box.InstallDir, "BraveTorUpdater.dll")));
        Assert.False(File.Exists(Path.Combine(box.InstallDir, "BraveTorLauncher.dll")));
        Assert.False(Directory.Exists(staging) || Directory.Exists(backup) || File.Exists(Path.Combine(box.AppData, "update.zip")));
        box.AssertLogged("Source: " + staging, "Target: " + box.InstallDir, "DELETE OLD BACKUP", "BACKUP COMPLETE", "App exited",
            "SKIP LAUNCHER FILE : BraveTorLauncher.dll", "Files copied", "CLEANUP COMPLETE", "App restarted", "=== UPDATE END ===");
        box.AssertLogged("App exited", "SKIP UPDATER FILE : BraveTorUpdater.dll", "Files copied");
        Assert.DoesNotContain("DISPLAYVERSION", box.Log);

        string restarted = Path.Combine(box.InstallDir, "restarted");
        for (int i = 0; i < 100 && !File.Exists(restarted); i++)
        {
            Thread.Sleep(100);
        }
        Assert.Equal(box.InstallDir, File.ReadAllText(restarted).Trim());
    }

    // An error while copying rolls the install folder back from the backup and leaves TEMP/updater_error.log.
    [Fact]
    public void CopyErrorRollsBackFromBackup()
    {
        using Sandbox box = new Sandbox();
        box.Install("BraveTorUpdater");
        string staging = Path.Combine(box.AppData, "staging");
        File.WriteAllText(Path.Combine(box.InstallDir, "BraveTor.dll"), "old client");
        Directory.CreateDirectory(Path.Combine(box.InstallDir, "data", "cache"));
        File.WriteAllText(Path.Combine(box.InstallDir, "data", "cache", "old.txt"), "old");
        Directory.CreateDirectory(Path.Combine(staging, "data"));
        File.WriteAllText(Path.Combine(staging, "BraveTor.dll"), "new client");
        // A file where the install folder holds a folder of the same name cannot be copied.
        File.WriteAllText(Path.Combine(staging, "data", "cache"), "new");

        box.Run(Path.Combine(box.InstallDir, "BraveTorUpdater"), staging, box.InstallDir);

        Assert.Equal("old client", File.ReadAllText(Path.Combine(box.InstallDir, "BraveTor.dll")));
        box.AssertLogged("BACKUP COMPLETE", "COPY RETRY (10) : cache", "ERROR OCCURED",
            "COPY FAILED : " + Path.Combine(box.InstallDir, "data", "cache"), "ROLLBACK START", "ROLLBACK COMPLETE");
        Assert.DoesNotContain("App restarted", box.Log);
        Assert.Contains("COPY FAILED", File.ReadAllText(Path.Combine(box.Root, "updater_error.log")));
    }
}
