/*
 * Starts the WPF application. On startup it applies an accent colour, allows only one running
 * instance through a named mutex, sets the REST API base URL from configuration, runs an update
 * check and then starts the generic host, whose container supplies the main window, the Wpf.Ui
 * services and the pages. The update check downloads version.json and its detached signature,
 * verifies them against an embedded RSA public key, and compares the server version with the
 * assembly version. A newer version is downloaded as a zip, hash-checked, extracted to a staging
 * folder, checked file by file and recorded in update.flag, and then the process exits. Otherwise
 * the installed files are checked against the same manifest.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.Services;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Pages.Blank;
using BraveTor.Views.Windows;
using SkiaSharp;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Windows;
using Wpf.Ui;
using Wpf.Ui.Abstractions;

namespace BraveTor;
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    /// <summary>
    /// VerifyRsaSignature checks version.json.sig against this public key. If the check fails, the
    /// update check returns before the manifest is parsed, so this key must match the one that
    /// signs the server manifest.
    /// </summary>
    private const string UpdatePublicKeyBase64 = "MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEA4XxzWdWtcSY+ukMEUFocJa8uVoMqLHGw05RJRRTTuFP2xV0p94bWrlBiooptkmS9Z1+Fz2qC88/Up1EL25MJ712VIIFoAv3uuVJX3+Dsnzbhf2A4VnlYtDv0kb/IF5rehFthedBzRsTjJPWVTJFde7EJMNHrCIMet9XVauMkdH1igrSIN2yrL8sTAl/Du/2CrqlTeydCbm4ZgZVv05ctiThCigUND6JYdG8SItcBbQHpuI/UW/oNRMT2IMC2Bdy/zQUx2OnjC8R/oU+nTw9GPoTXdGcXSrasPQHqDooEjYCWfpjlAzVWdP1zknJ0tmU61aadHjKrpzX3o6lghxOChSENBtoUwyA3mOK7P8W7JmXqHKA9sPUDF8azQz4Itqx/5zk1buVPIn+uMO7cJEd9+x9hkepYBfAwp69BNulqRRGdc2qi7DtQEln0FrU3lsUzhxZJ9wMJGmf0bX0o2EGBkD4W5Bdxm8S7MtwTaZqNMNpLwFM/1gQHZ0XTHoSycfGtAgMBAAE=";
    /// <summary>
    /// Created with initial ownership, so a second instance gets createdNew false. Keeping it in a
    /// field keeps the mutex object reachable for the life of the application.
    /// </summary>
    private System.Threading.Mutex _mutex;
    /// <summary>
    /// Built together with App, so it exists even when no update is found. It is shown only when a
    /// newer version is detected.
    /// </summary>
    private UpdateWindow updateWindow = new UpdateWindow();

    public App()
    {
        // The handlers are registered in the constructor so they are active before OnStartup runs.
        this.DispatcherUnhandledException += App_DispatcherUnhandledException;

        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
    }

    /// <summary>
    /// Built once, statically. OnStartup and CheckUpdateAsync resolve IConfiguration from it before
    /// StartAsync, which works because Build has already created the service provider.
    /// CreateDefaultBuilder adds appsettings.json and environment variables as configuration
    /// sources.
    /// </summary>
    private static readonly IHost _host = Host
    .CreateDefaultBuilder()
    .ConfigureAppConfiguration(c =>
    {
        // AppContext.BaseDirectory ends with a separator, so GetDirectoryName returns that same
        // folder without it. For example, "C:\App\" becomes "C:\App".
        c.SetBasePath(Path.GetDirectoryName(AppContext.BaseDirectory));
    })
    .ConfigureServices((context, services) =>
    {
        // Hosted services run when _host.StartAsync is called at the end of OnStartup, not when
        // the host is built.
        services.AddHostedService<ApplicationHostService>();

        // Theme manipulation
        services.AddSingleton<IThemeService, ThemeService>();

        // TaskBar manipulation
        services.AddSingleton<ITaskBarService, TaskBarService>();

        // Service containing navigation, same as INavigationWindow... but without window
        services.AddSingleton<INavigationViewPageProvider, NavigationViewPageProvider>();

        // Main window navigation
        services.AddSingleton<INavigationService, NavigationService>();

        // Main window with navigation
        services.AddSingleton<ISnackbarService, Wpf.Ui.SnackbarService>();
        services.AddSingleton<IContentDialogService, Wpf.Ui.ContentDialogService>();
        services.AddSingleton<INavigationWindow, MainWindow>();
        // Each page is a singleton, so every navigation to a page reuses one instance and keeps
        // its state.
        services.AddSingleton<FireMonitoringNullPage>();
        services.AddSingleton<DashboardNullPage>();
        services.AddSingleton<HomeNullPage_Total>();
        services.AddSingleton<HomeNullPage_MultiFire>();
        services.AddSingleton<HomeNullPage_HybridFire>();
        services.AddSingleton<HomeNullPage_Tag>();
        services.AddSingleton<HomeNullPage_Addition>();
        services.AddSingleton<LogHistoryNullPage>();
        services.AddSingleton<DeviceSearchNullPage>();
        services.AddSingleton<DataAnalysisNullPage>();
        services.AddSingleton<SettingNullPage>();

        // Binds the "AppConfig" section to AppConfig options, which can then be injected as
        // IOptions<AppConfig>.
        services.Configure<AppConfig>(context.Configuration.GetSection("AppConfig"));

    }).Build();

    private async void OnStartup(object sender, System.Windows.StartupEventArgs e)
    {
        try{
            // Applied first, as the Light theme, so windows created afterwards, including the
            // update window when it is shown, use this accent colour.
            Wpf.Ui.Appearance.ApplicationAccentColorManager.Apply(System.Windows.Media.Color.FromArgb(0xFF, 0xB2, 0x29, 0x2E),
                   Wpf.Ui.Appearance.ApplicationTheme.Light, false);
            bool createdNew;
            _mutex = new System.Threading.Mutex(true, "BraveTor_MUTEX", out createdNew);
            // Without explicit shutdown, closing the update window before any other window is open
            // would end the application.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (!createdNew)
            {
                // A second instance shows a message and ends with exit code 0. The return after
                // Environment.Exit is never reached.
                System.Windows.MessageBox.Show("이미 실행 중입니다.");
                Environment.Exit(0);
                return;
            }
            // AppConfig:ApiBaseUrl and AppConfig:UpdateBaseUrl come from appsettings.json beside the
            // program or from the environment (AppConfig__ApiBaseUrl); unset, the defaults stay.
            RestApi.ApiService.BaseUrl = _host.Services.GetRequiredService<IConfiguration>()["AppConfig:ApiBaseUrl"] ?? RestApi.ApiService.BaseUrl;
            // The update check is awaited before the host starts, so its Environment.Exit paths
            // end the process before any hosted service runs.
            await CheckUpdateAsync();   // 업데이트 체크
            await _host.StartAsync();   // 내부 프로그램 시작
        }
        catch (Exception ex)
        {
            // Reached if the mutex, the configuration lookup or StartAsync throws. The host is
            // then left unstarted and the exception text is both shown and logged.
            System.Windows.MessageBox.Show(ex.ToString());
            UpdateLogger.AppError(ex.ToString());
        }
    }

    private async void OnExit(object sender, System.Windows.ExitEventArgs e)
    {
        await _host.StopAsync();        // 호스팅 종료
        _host.Dispose();                // 내부 자원 반납
    }

    /// <summary>
    /// Each step is logged, and the order matters: the signature is verified before the bytes are
    /// parsed, and the manifest hashes are checked before staging is recorded. Failures before the
    /// version comparison return quietly, and startup continues on the current version. Hash
    /// mismatches found by ValidateFiles end the process.
    /// </summary>
    private async Task CheckUpdateAsync()
    {
        try
        {
            UpdateLogger.AppInfo("=================================");
            UpdateLogger.AppInfo("UPDATE CHECK START");
            UpdateLogger.AppInfo("=================================");

            using HttpClient client = new HttpClient();
            // File names are appended by plain concatenation, so the configured base URL must end
            // with a slash.
            string updateBaseUrl = _host.Services.GetRequiredService<IConfiguration>()["AppConfig:UpdateBaseUrl"] ?? "https://cloud.example/update/";

            string appData = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData),
                "BraveTor");

            // Has no effect if the folder already exists. The zip, the staging folder and
            // update.flag all live here.
            Directory.CreateDirectory(appData);

            string zipPath =
                Path.Combine(appData, "update.zip");

            string stagingPath =
                Path.Combine(appData, "staging");

            UpdateLogger.AppInfo("REQUEST VERSION.JSON");

            // Kept as raw bytes because the signature is checked over these exact bytes, before
            // any UTF-8 decoding.
            byte[] jsonBytes =
                await client.GetByteArrayAsync(
                    updateBaseUrl + "version.json");

            UpdateLogger.AppInfo("VERSION.JSON RECEIVED");

            Crypto sigCrypto = new Crypto();
            UpdateLogger.AppInfo("SIGNATURE VERIFY START");
            string signature;
            try
            {
                signature = await client.GetStringAsync(updateBaseUrl + "version.json.sig");
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("SIGNATURE FILE FETCH FAILED : " + ex.Message);
                // If the signature cannot be fetched, the check returns without validating any
                // files, and the host still starts.
                return;
            }

            if (!sigCrypto.VerifyRsaSignature(jsonBytes, signature, UpdatePublicKeyBase64))
            {
                UpdateLogger.AppError("SIGNATURE VERIFY FAILED - ABORT");
                return;
            }

            UpdateLogger.AppInfo("SIGNATURE VERIFY SUCCESS");

            string json = Encoding.UTF8.GetString(jsonBytes);
            // The default serializer matches JSON keys case-sensitively to VersionInfo's lowercase
            // property names. Null comes back only for a literal null document; malformed JSON
            // throws into the outer catch.
            VersionInfo? info = System.Text.Json.JsonSerializer.Deserialize<VersionInfo>(json);

            if (info == null)
            {
                UpdateLogger.AppError("VERSION.JSON DESERIALIZE FAILED");
                return;
            }

            Crypto crypto = new Crypto();

            Version? localVersion =
                Assembly.GetExecutingAssembly().GetName().Version;

            // Throws for a missing or malformed version, such as the empty default, and the outer
            // catch handles it. Components compare numerically, so "1.2.10" is newer than "1.2.9".
            Version serverVersion =
                new Version(info.version);

            UpdateLogger.AppInfo($"LOCAL VERSION : {localVersion}");
            UpdateLogger.AppInfo($"SERVER VERSION : {serverVersion}");

            if (serverVersion > localVersion)
            {
                UpdateLogger.AppInfo("NEW VERSION DETECTED");

                // 업데이트 창 표시
                updateWindow.Show();

                // 기존 zip 제거
                if (File.Exists(zipPath))
                {
                    // Old artifacts are removed first, because the ExtractToDirectory overload
                    // used below throws when a target file already exists.
                    File.Delete(zipPath);
                }

                // 기존 staging 제거
                if (Directory.Exists(stagingPath))
                {
                    Directory.Delete(
                        stagingPath,
                        true);
                }

                UpdateLogger.AppInfo("DOWNLOAD START");
                updateWindow.SetStatus("업데이트 다운로드 중...");

                // zip 다운로드
                using (Stream stream =
                          await client.GetStreamAsync(info.url))
                {
                    using (FileStream fs =
                              new FileStream(
                                  zipPath,
                                  FileMode.Create))
                    {
                        // The FileStream is disposed at the end of this block, so the hash below
                        // reads the complete written file.
                        await stream.CopyToAsync(fs);
                    }
                }

                UpdateLogger.AppInfo(
                    "DOWNLOAD COMPLETE : " + zipPath);

                UpdateLogger.AppInfo("SHA256 VERIFY START");
                updateWindow.SetStatus("파일 검증 중...");

                // zip 검증
                if (!crypto.GetFileSHA256(zipPath)
                           .Equals(
                               info.sha256,
                               StringComparison.OrdinalIgnoreCase))
                {
                    UpdateLogger.AppError(
                        "SHA256 VERIFY FAILED");

                    updateWindow.Close();

                    System.Windows.MessageBox.Show(
        "업데이트 파일 검증 실패\n" +
        "기존 버전으로 계속 실행됩니다.");
                    return;
                }

                UpdateLogger.AppInfo(
                    "SHA256 VERIFY SUCCESS");

                UpdateLogger.AppInfo(
                    "EXTRACT START");

                updateWindow.SetStatus("업데이트 적용 중...");

                // staging 생성
                Directory.CreateDirectory(
                    stagingPath);

                // zip 압축 해제
                ZipFile.ExtractToDirectory(
                    zipPath,
                    stagingPath);



                try
                {
                    // ValidateFiles ends the process itself on a hash mismatch. This catch handles
                    // only the exceptions it throws, closing the window and letting startup
                    // continue.
                    ValidateFiles(stagingPath, info, crypto);
                }
                catch (Exception ex)
                {
                    UpdateLogger.AppError(ex.ToString());
                    updateWindow.Close();
                    return;
                }

                UpdateLogger.AppInfo(
                    "EXTRACT COMPLETE");

                // updater 경로
                string updaterPath =
                    Path.Combine(
                        AppContext.BaseDirectory,
                        "BraveTorUpdater.exe");

                UpdateLogger.AppInfo(
                    "START UPDATER : " + updaterPath);

                updateWindow.SetStatus("프로그램 재시작 중...");

                // The flag file's content is the staging folder path.
                File.WriteAllText(
                    Path.Combine(appData, "update.flag"),
                    stagingPath);

                UpdateLogger.AppInfo(
                    "APPLICATION EXIT");

                // 현재 프로그램 종료
                updateWindow.Close();

                await Task.Delay(300);

                // Exit code 0 ends the process, so the host never starts on this path.
                Environment.Exit(0);

                return;
            }
            else
            {
                UpdateLogger.AppInfo(
                    "ALREADY LATEST VERSION");

                // With no newer version, the installed base directory is checked against the same
                // signed manifest, and a mismatch ends the process.
                ValidateInstalledFiles(
    AppContext.BaseDirectory,
    info,
    crypto);
                return;
            }
        }
        catch(Exception ex)
        {
            // Failures not handled above, such as network errors, a bad version string or
            // extraction errors, are shown and logged. Startup then continues with the host.
            System.Windows.MessageBox.Show(
                "업데이트 확인 실패\n"
                + ex.Message);

            UpdateLogger.AppError(
                ex.ToString());

            updateWindow.Close();
        }
    }

    /// <summary>
    /// The shape of version.json. Absent keys keep "" as their value. sha256 covers the zip; the
    /// other hashes cover individual files.
    /// </summary>
    public class VersionInfo
    {
        public string version { get; set; } = "";

        public string url { get; set; } = "";

        public string sha256 { get; set; } = "";

        public string exe_sha256 { get; set; } = "";

        public string dll_sha256 { get; set; } = "";

        public string updater_exe_sha256 { get; set; } = "";

        public string updater_dll_sha256 { get; set; } = "";
    }

    /// <summary>
    /// Checks files in a fixed order: exe, dll, updater exe, updater dll. The first mismatch logs,
    /// shows a message and exits with code 0. The exe and dll hashes are always compared.
    /// </summary>
    private void ValidateFiles(string path, VersionInfo info, Crypto crypto)
    {
        string exePath = Path.Combine(
    path,
    "BraveTor.exe");

        string dllPath = Path.Combine(
            path,
            "BraveTor.dll");

        string updaterExePath = Path.Combine(
            path,
            "BraveTorUpdater.exe");

        string updaterDllPath = Path.Combine(
            path,
            "BraveTorUpdater.dll");

        if (!crypto.GetFileSHA256(exePath)
       .Equals(
           info.exe_sha256,
           StringComparison.OrdinalIgnoreCase))
        {
            UpdateLogger.AppError(
                "EXE TAMPERING DETECTED");

            System.Windows.MessageBox.Show(
                "프로그램 무결성 검증 실패");

            Environment.Exit(0);
            return;
        }

        if (!crypto.GetFileSHA256(dllPath)
           .Equals(
               info.dll_sha256,
               StringComparison.OrdinalIgnoreCase))
        {
            UpdateLogger.AppError(
                "DLL TAMPERING DETECTED");

            System.Windows.MessageBox.Show(
                "프로그램 무결성 검증 실패");

            Environment.Exit(0);
            return;
        }

        // Updater checks run only when the manifest has a hash and the file exists. A manifest
        // with no updater_exe_sha256, for example, skips this check.
        if (!string.IsNullOrEmpty(info.updater_exe_sha256) && File.Exists(updaterExePath)
        && !crypto.GetFileSHA256(updaterExePath)
           .Equals(
               info.updater_exe_sha256,
               StringComparison.OrdinalIgnoreCase))
        {
            UpdateLogger.AppError(
                "UPDATER EXE TAMPERING DETECTED");

            System.Windows.MessageBox.Show(
                "프로그램 무결성 검증 실패");

            Environment.Exit(0);
            return;
        }

        if (!string.IsNullOrEmpty(info.updater_dll_sha256) && File.Exists(updaterDllPath) 
        && !crypto.GetFileSHA256(updaterDllPath)
           .Equals(
               info.updater_dll_sha256,
               StringComparison.OrdinalIgnoreCase))
        {
            UpdateLogger.AppError(
                "UPDATER DLL TAMPERING DETECTED");

            System.Windows.MessageBox.Show(
                "프로그램 무결성 검증 실패");

            Environment.Exit(0);
            return;
        }
    }

    private void ValidateInstalledFiles(string path, VersionInfo info, Crypto crypto)
    {
        ValidateFiles(path, info, crypto);
    }

    private void App_DispatcherUnhandledException(
    object sender,
    System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        UpdateLogger.AppError(
            e.Exception.ToString());

        System.Windows.MessageBox.Show(
            "예기치 않은 오류가 발생했습니다.");

        // Marking the exception handled stops WPF from terminating the application after the
        // message.
        e.Handled = true;
    }

    private void TaskScheduler_UnobservedTaskException(
        object? sender,
        UnobservedTaskExceptionEventArgs e)
    {
        UpdateLogger.AppError(
            e.Exception.ToString());

        // Marks the exception as observed after logging it.
        e.SetObserved();
    }

    private void CurrentDomain_UnhandledException(
        object sender,
        UnhandledExceptionEventArgs e)
    {
        // This event can only log; it cannot stop the process from terminating.
        if (e.ExceptionObject is Exception ex)
        {
            UpdateLogger.AppError(
                ex.ToString());
        }
    }
}
