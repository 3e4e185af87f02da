/*
 * Replaces an installed client's files with those from a source folder, keeping a backup so a
 * failure can be rolled back. Main takes the source and target folders as arguments and waits for
 * the client process to end. It backs up the target under local app data, then copies the source
 * over the target with CopyFiles, which retries each file and skips launcher and updater files. On
 * Windows it then writes the new client DLL's assembly version into matching uninstall entries,
 * deletes the update zip, staging folder and backup, and restarts the client. An exception in that
 * sequence copies the backup back over the target if the backup still exists, then writes the
 * error to a file in the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;
using Microsoft.Win32;

class Program
{
    private const string ProductDisplayName = "Oblalix Cloud Client";
    static void Main(string[] args)
    {
        // These start empty so the catch block can read them; while backup is still empty,
        // Directory.Exists returns false and the rollback reports no backup.
        string source = "";
        string target = "";
        string backup = "";

        try
        {
            Log("=== UPDATE START ===");
            // 念のため残存プロセスを終了
            foreach (var p in Process.GetProcessesByName("BraveTor"))
            {
                try
                {
                    // Each leftover client process gets three seconds to end on its own before it
                    // is killed; any error on one process is ignored and the loop moves on.
                    if (!p.WaitForExit(3000))
                    {
                        p.Kill();
                        p.WaitForExit();
                    }
                }
                catch
                {
                }
            }
            // Arguments are checked only after the kill loop, so even an invalid call stops
            // running client processes.
            if (args.Length < 2)
            {
                Log("INVALID ARGS");
                return;
            }

            // Quote characters are trimmed from both ends, so a path passed as "C:\x" with literal
            // quotes becomes C:\x.
            source = args[0].Trim('"');
            target = args[1].Trim('"');

            string localAppDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "BraveTor"
            );

            backup = Path.Combine(localAppDir, "backup");

            Log("Source: " + source);
            Log("Target: " + target);

            // アプリ終了待ち
            WaitForAppExit("BraveTor");

            // Safety:
            // 前回backupを削除
            if (Directory.Exists(backup))
            {
                // Removing an earlier backup makes the new backup hold only the current target's
                // files.
                Log("DELETE OLD BACKUP");
                Directory.Delete(backup, true);
            }

            // Safety:
            // backup作成
            Log("BACKUP START");
            // The backup skips the same launcher and updater files as the update, so a rollback
            // never touches them.
            CopyFiles(target, backup);
            Log("BACKUP COMPLETE");

            Log("App exited");

            // Copy:
            // アプリ更新
            CopyFiles(source, target);

            Log("Files copied");

            // Registry:
            // 配布物更新後の実バージョンに合わせて表示用バージョンを更新
            if (OperatingSystem.IsWindows())
            {
                // This runs after the copy because the version is read from the newly copied DLL;
                // errors inside are caught and logged and don't start a rollback.
                UpdateDisplayVersion(target);
            }

            string zip = Path.Combine(localAppDir, "update.zip");
            string staging = Path.Combine(localAppDir, "staging");

            // Cleanup:
            // 更新物を削除
            Log("CLEANUP START");
            // These deletes swallow errors, so a leftover file that can't be removed doesn't turn
            // a finished update into a rollback.
            SafeDeleteFile(zip);
            SafeDeleteDirectory(staging);
            SafeDeleteDirectory(backup);
            Log("CLEANUP COMPLETE");

            // Restart:
            // アプリ再起動
            string clientExe = Path.Combine(
                target,
                "BraveTor.exe"
            );

            // If starting the client throws, the backup has already been deleted, so the catch
            // reports no backup instead of restoring files.
            Process.Start(new ProcessStartInfo
            {
                FileName = clientExe,
                WorkingDirectory = target,
                UseShellExecute = true
            });

            Log("App restarted");

            Log("=== UPDATE END ===");
        }
        catch (Exception ex)
        {
            // TryLog is used because the caught error may itself have come from Log.
            TryLog("ERROR OCCURED");
            TryLog(ex.ToString());

            try
            {
                TryLog("ROLLBACK START");

                if (Directory.Exists(backup))
                {
                    // Rollback overwrites target files with the backup but does not delete files
                    // the update added, so those stay in place.
                    CopyFiles(
                        backup,
                        target
                    );

                    TryLog("ROLLBACK COMPLETE");
                }
                else
                {
                    TryLog("BACKUP NOT FOUND");
                }
            }
            catch (Exception rollbackEx)
            {
                TryLog("ROLLBACK FAILED");
                TryLog(rollbackEx.ToString());
            }

            // This write sits outside any try, so an error here escapes Main.
            File.WriteAllText(
                Path.Combine(Path.GetTempPath(), "updater_error.log"),
                ex.ToString()
            );
        }
    }

    /// <summary>
    /// Polls every 500 ms; when the count reaches 61, about 30 seconds, it throws, which ends the
    /// update in Main's catch.
    /// </summary>
    static void WaitForAppExit(string processName)
    {
        int wait = 0;

        while (Process.GetProcessesByName(processName).Length > 0)
        {
            Thread.Sleep(500);

            wait++;

            // 最大30秒待機
            if (wait > 60)
            {
                throw new Exception("APP EXIT TIMEOUT");
            }
        }
    }

    /// <summary>
    /// Mirrors every file under source to the same relative path under target, creating subfolders
    /// as needed, e.g. source\a\b.dll goes to target\a\b.dll. Existing files are overwritten; files
    /// present only in target are left alone.
    /// </summary>
    static void CopyFiles(
        string source,
        string target)
    {
        foreach (string file in
                 Directory.GetFiles(
                     source,
                     "*",
                     SearchOption.AllDirectories))
        {
            string fileName = Path.GetFileName(file);

            // LauncherはUpdaterから更新しない
            if (fileName.StartsWith(
                    "BraveTorLauncher",
                    StringComparison.OrdinalIgnoreCase))
            {
                Log("SKIP LAUNCHER FILE : " + fileName);
                continue;
            }

            // Updater自身(BraveTorUpdater*)は更新しない
            if (fileName.StartsWith(
                    "BraveTorUpdater",
                    StringComparison.OrdinalIgnoreCase))
            {
                Log("SKIP UPDATER FILE : " + fileName);
                continue;
            }

            string relative =
                Path.GetRelativePath(source, file);

            string dest =
                Path.Combine(target, relative);

            Directory.CreateDirectory(
                Path.GetDirectoryName(dest)!
            );

            bool copied = false;

            // Up to ten attempts 300 ms apart, about three seconds, give a locked file time to be
            // released; the tenth failure throws and stops the whole copy, leaving files copied so
            // far in place.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    File.Copy(
                        file,
                        dest,
                        true
                    );

                    copied = true;
                    break;
                }
                catch (Exception ex)
                {
                    Log("COPY RETRY (" + (i + 1) + ") : " + fileName);

                    Log(ex.Message);

                    Thread.Sleep(300);
                }
            }

            if (!copied)
            {
                throw new Exception(
                    "COPY FAILED : " + dest
                );
            }
        }
    }

    /// <summary>
    /// Any error is ignored and the file simply stays.
    /// </summary>
    static void SafeDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Deletes recursively; a failure partway can leave some contents behind with no error
    /// reported.
    /// </summary>
    static void SafeDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The version written is the four-part assembly version, e.g. 1.2.3.0.
    /// </summary>
    [SupportedOSPlatform("windows")]
    static void UpdateDisplayVersion(string targetPath)
    {
        try
        {
            string clientDll = Path.Combine(targetPath, "BraveTor.dll");
            if (!File.Exists(clientDll))
            {
                Log("DISPLAYVERSION SKIP : client dll not found");
                return;
            }

            var version = AssemblyName.GetAssemblyName(clientDll).Version;
            if (version == null)
            {
                Log("DISPLAYVERSION SKIP : version not found");
                return;
            }

            string displayVersion = version.ToString();
            // Both registry views are tried because a matching entry may sit under either; both
            // calls run before the results are combined.
            bool updated32 = TryUpdateDisplayVersion(RegistryView.Registry32, displayVersion);
            bool updated64 = TryUpdateDisplayVersion(RegistryView.Registry64, displayVersion);

            Log(updated32 || updated64
                ? "DISPLAYVERSION UPDATED : " + displayVersion
                : "DISPLAYVERSION SKIP : uninstall entry not found");
        }
        catch (Exception ex)
        {
            Log("DISPLAYVERSION UPDATE FAILED");
            Log(ex.Message);
        }
    }

    [SupportedOSPlatform("windows")]
    static bool TryUpdateDisplayVersion(RegistryView view, string version)
    {
        bool updated = false;
        // The uninstall list is opened read-only, and each entry is then opened for writing; an
        // entry that fails to open or write is skipped silently by the empty catch.
        using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
        using var uninstall = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
        if (uninstall == null)
        {
            return false;
        }

        foreach (string name in uninstall.GetSubKeyNames())
        {
            try
            {
                using var key = uninstall.OpenSubKey(name, writable: true);
                if (key == null)
                {
                    continue;
                }

                string? displayName = key.GetValue("DisplayName") as string;
                // Every entry whose display name matches, ignoring case, is updated, so duplicate
                // entries all get the new version.
                if (displayName != null &&
                    string.Equals(displayName, ProductDisplayName, StringComparison.OrdinalIgnoreCase))
                {
                    key.SetValue("DisplayVersion", version, RegistryValueKind.String);
                    Log($"DISPLAYVERSION SET ({view}) : {name} -> {version}");
                    updated = true;
                }
            }
            catch
            {
            }
        }

        return updated;
    }

    /// <summary>
    /// This path is computed once, when the class is initialized.
    /// </summary>
    private static string LogDir =
    Path.Combine(
        Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData
        ),
        "BraveTor",
        "logs"
    );

    static void Log(string message)
    {
        // Each run appends to a log file named by the current day. A failure to log throws; the
        // error handler in Main logs through TryLog, which ignores such failures.
        Directory.CreateDirectory(LogDir);

        string file = Path.Combine(
            LogDir,
            $"updater_{DateTime.Now:yyyy-MM-dd}.log"
        );

        File.AppendAllText(
            file,
            $"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}"
        );
    }

    /// <summary>
    /// Used where a logging failure must not hide the error being handled.
    /// </summary>
    private static void TryLog(string message)
    {
        try
        {
            Log(message);
        }
        catch
        {
        }
    }
}
