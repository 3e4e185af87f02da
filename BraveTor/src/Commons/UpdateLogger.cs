/*
 * Appends timestamped lines for app messages to a daily file. The static constructor prepares the
 * folder and prunes old files once, before the first write. Each write is serialized by one lock,
 * and any I/O failure is swallowed.
 */
using System;
using System.IO;

namespace BraveTor.Commons
{
    /// <summary>
    /// 업데이트 확인 및 앱 오류 기록용 단순 파일 로거 (%LOCALAPPDATA%\BraveTor\logs\update_YYYY-MM-dd.log).
    /// AuthLogger 와 같은 폴더, 같은 줄 형식, 30일 지난 파일 정리.
    /// </summary>
    public static class UpdateLogger
    {
        private static readonly object _lock = new object();
        private static readonly string LogDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "BraveTor", "logs");

        static UpdateLogger()
        {
            try
            {
                Directory.CreateDirectory(LogDir);
                foreach (var f in Directory.GetFiles(LogDir, "update_*.log"))
                {
                    // Age is judged by the last write time, so a file still being written today is
                    // kept.
                    if (File.GetLastWriteTime(f) < DateTime.Now.AddDays(-30))
                        File.Delete(f);
                }
            }
            catch { }
        }

        public static void AppInfo(string message) => Write("APP", "INFO", message);
        public static void AppError(string message) => Write("APP", "ERROR", message);

        private static void Write(string category, string level, string message)
        {
            try
            {
                // The lock keeps lines from threads in this process from interleaving in the file.
                lock (_lock)
                {
                    Directory.CreateDirectory(LogDir);
                    // The date is taken at each write, so the first line after midnight starts a
                    // new file.
                    var path = Path.Combine(LogDir, $"update_{DateTime.Now:yyyy-MM-dd}.log");
                    var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{category}] [{level}] {message}{Environment.NewLine}";
                    File.AppendAllText(path, line);
                }
            }
            catch { }
        }
    }
}
