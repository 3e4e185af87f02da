/*
 * Starts the app installed beside the launcher, waits for it to exit, and then acts on an update
 * request left as a flag file whose text is a staging folder path. For a request, it fetches the
 * expected SHA-256 hashes of the updater exe and dll, checks the staged copies, copies them over
 * the installed ones and checks those again. Only then does it start the updater with elevation,
 * passing the staging and install folders. Each branch that handles a request deletes the flag,
 * but an exception caught in Main leaves it in place. Every step is appended to a daily log file.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

class Program
{
    /// <summary>
    /// Same root folder as AppDataPath; Log writes one file per local calendar day here.
    /// </summary>
    private static string LogDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BraveTor",
        "logs");

    private static readonly string AppName = "BraveTor.exe";

    private static readonly string UpdaterName = "BraveTorUpdater.exe";
    private static readonly string UpdaterDllName = "BraveTorUpdater.dll";
    /// <summary>
    /// The BRAVETOR_UPDATE_URL environment variable, when set, replaces the built-in location of
    /// the version JSON.
    /// </summary>
    private static readonly string VersionJsonUrl = Environment.GetEnvironmentVariable("BRAVETOR_UPDATE_URL") ?? "https://updates.example/update/version.json";

    private static readonly string AppDataPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BraveTor");

    /// <summary>
    /// The file's presence after the app exits is the update request; its trimmed text names the
    /// staging folder.
    /// </summary>
    private static readonly string UpdateFlagPath = Path.Combine(
        AppDataPath,
        "update.flag");

    static void Main(string[] args)
    {
        try
        {
            Log("=== LAUNCHER START ===");

            string baseDir = AppContext.BaseDirectory;

            Log("BASE DIR : " + baseDir);

            string appPath = Path.Combine(baseDir, AppName);

            if (!File.Exists(appPath))
            {
                Log("APP NOT FOUND : " + appPath);
                return;
            }

            // With UseShellExecute, Process.Start can return null when no new process is started,
            // which the null check below handles.
            Process? process = Process.Start(new ProcessStartInfo
            {
                FileName = appPath,
                WorkingDirectory = baseDir,
                UseShellExecute = true
            });

            if (process == null)
            {
                Log("APP START FAILED");
                return;
            }

            Log("APP STARTED");

            // Blocks until the app exits, so a flag written during the session is seen and the
            // updater files are no longer in use.
            process.WaitForExit();

            Log("APP EXITED");

            if (!File.Exists(UpdateFlagPath))
            {
                Log("UPDATE FLAG NOT FOUND");
            }
            else
            {
                Log("UPDATE REQUEST DETECTED");

                // Trim drops the surrounding whitespace and any trailing newline that would
                // otherwise break the directory lookup.
                string stagingPath = File.ReadAllText(UpdateFlagPath).Trim();

                if (!Directory.Exists(stagingPath))
                {
                    Log("STAGING PATH NOT FOUND : " + stagingPath);
                    SafeDeleteFile(UpdateFlagPath);
                }
                else
                {
                    var hashes = GetExpectedUpdaterHashes();

                    // Null means the fetch or parse failed; two empty hashes mean nothing could be
                    // checked. Either case aborts, so at least one hash must be known.
                    if (hashes == null ||
                        (string.IsNullOrEmpty(hashes.Value.exeHash) &&
                         string.IsNullOrEmpty(hashes.Value.dllHash)))
                    {
                        Log("EXPECTED UPDATER HASH UNAVAILABLE - ABORT UPDATE");
                        SafeDeleteFile(UpdateFlagPath);
                    }
                    else if (!VerifyUpdaterFiles(
                        stagingPath,
                        hashes.Value.exeHash,
                        hashes.Value.dllHash))
                    {
                        Log("STAGED UPDATER VERIFY FAILED - ABORT UPDATE");
                        SafeDeleteFile(UpdateFlagPath);
                    }
                    else
                    {
                        Log("STAGED UPDATER VERIFY OK");

                        // Only the updater exe and dll are copied here; the updater receives the
                        // staging path for the remaining files.
                        ReplaceUpdater(stagingPath, baseDir);

                        string updaterPath = Path.Combine(baseDir, UpdaterName);

                        // The copies are hashed again in the install folder, so the updater
                        // started is the one whose hashes matched.
                        if (!File.Exists(updaterPath))
                        {
                            Log("UPDATER NOT FOUND : " + updaterPath);
                            SafeDeleteFile(UpdateFlagPath);
                        }
                        else if (!VerifyUpdaterFiles(
                            baseDir,
                            hashes.Value.exeHash,
                            hashes.Value.dllHash))
                        {
                            Log("INSTALLED UPDATER VERIFY FAILED - ABORT UPDATE");
                            SafeDeleteFile(UpdateFlagPath);
                        }
                        else
                        {
                            Log("INSTALLED UPDATER VERIFY OK");
                            Log("START UPDATER : " + updaterPath);

                            // The "runas" verb asks for elevation; if it is refused, Process.Start
                            // throws and the catch in Main logs it, leaving the flag in place.
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = updaterPath,
                                ArgumentList = { stagingPath, baseDir },
                                UseShellExecute = true,
                                Verb = "runas"
                            });

                            SafeDeleteFile(UpdateFlagPath);

                            Log("LAUNCHER EXIT FOR UPDATE");
                            return;
                        }
                    }
                }
            }

            Log("=== LAUNCHER END ===");
            Environment.Exit(0);
        }
        catch (Exception ex)
        {
            Log(ex.ToString());
        }
    }

    private static void ReplaceUpdater(
        string stagingPath,
        string installPath)
    {
        Log("REPLACE UPDATER START");

        // Only top-level files are scanned, and names match case-insensitively. Existing files are
        // overwritten.
        string[] files = Directory.GetFiles(stagingPath);

        foreach (string src in files)
        {
            string fileName = Path.GetFileName(src);

            if (!fileName.Equals(UpdaterName, StringComparison.OrdinalIgnoreCase) &&
                !fileName.Equals(UpdaterDllName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            string dst = Path.Combine(
                installPath,
                fileName);

            Log("COPY : " + fileName);

            File.Copy(
                src,
                dst,
                true);
        }

        Log("REPLACE UPDATER COMPLETE");
    }

    /// <summary>
    /// Returns null on any failure: network error, the 15-second timeout, invalid JSON or a root
    /// that is not an object. A missing or null property becomes an empty string.
    /// </summary>
    private static (string exeHash, string dllHash)? GetExpectedUpdaterHashes()
    {
        try
        {
            using HttpClient http = new HttpClient();
            http.Timeout = TimeSpan.FromSeconds(15);

            string json = http.GetStringAsync(VersionJsonUrl)
                .GetAwaiter().GetResult();

            using JsonDocument doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            string exeHash = root.TryGetProperty("updater_exe_sha256", out var e)
                ? e.GetString() ?? "" : "";
            string dllHash = root.TryGetProperty("updater_dll_sha256", out var d)
                ? d.GetString() ?? "" : "";

            return (exeHash, dllHash);
        }
        catch (Exception ex)
        {
            Log("FETCH VERSION.JSON FAILED : " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// An empty expected hash skips that file's check, and a missing file counts as a mismatch.
    /// Comparison ignores case because ComputeSHA256 returns lowercase hex.
    /// </summary>
    private static bool VerifyUpdaterFiles(
        string folder,
        string exeHash,
        string dllHash)
    {
        if (!string.IsNullOrEmpty(exeHash))
        {
            string exePath = Path.Combine(folder, UpdaterName);

            if (!File.Exists(exePath) ||
                !ComputeSHA256(exePath).Equals(exeHash,
                    StringComparison.OrdinalIgnoreCase))
            {
                Log("UPDATER EXE HASH MISMATCH : " + exePath);
                return false;
            }
        }

        if (!string.IsNullOrEmpty(dllHash))
        {
            string dllPath = Path.Combine(folder, UpdaterDllName);

            if (!File.Exists(dllPath) ||
                !ComputeSHA256(dllPath).Equals(dllHash,
                    StringComparison.OrdinalIgnoreCase))
            {
                Log("UPDATER DLL HASH MISMATCH : " + dllPath);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Produces 64 lowercase hex characters, two for each of the 32 hash bytes.
    /// </summary>
    private static string ComputeSHA256(string filePath)
    {
        using SHA256 sha256 = SHA256.Create();
        using FileStream fs = File.OpenRead(filePath);
        byte[] hash = sha256.ComputeHash(fs);

        var sb = new StringBuilder();
        foreach (var b in hash)
        {
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Delete failures are logged instead of thrown, so a locked flag file does not abort the
    /// launcher.
    /// </summary>
    private static void SafeDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch (Exception ex)
        {
            Log("DELETE FAILED : " + path);
            Log(ex.Message);
        }
    }

    /// <summary>
    /// The directory is created on every call, so logging works even on a first run.
    /// </summary>
    private static void Log(string message)
    {
        Directory.CreateDirectory(LogDir);

        string file = Path.Combine(
            LogDir,
            "updater_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");

        // Each line gets a 24-hour local time prefix such as "[14:05:09] ".
        string log =
            "[" + DateTime.Now.ToString("HH:mm:ss") + "] " +
            message + Environment.NewLine;

        File.AppendAllText(file, log);
    }
}
