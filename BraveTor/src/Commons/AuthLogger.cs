/*
 * Static log writer shared by the auth and connection code. Six entry points tag each line with a
 * category and a level, and every write goes through one lock into a file named by the current
 * date. Both Write and the startup cleanup swallow every exception, so a log failure never reaches
 * the caller.
 */
using System;
using System.IO;

namespace BraveTor.Commons
{
    /// <summary>
    /// 인증/연결 문제 진단용 단순 파일 로거 (%LOCALAPPDATA%\BraveTor\logs\auth_YYYY-MM-dd.log).
    /// 토큰은 절대 전체를 쓰지 않고 선두 6글자 + 길이(MaskToken)로만 기록.
    /// </summary>
    public static class AuthLogger
    {
        private static readonly object _lock = new object();
        private static readonly string LogDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "BraveTor", "logs");

        /// <summary>
        /// Runs once before first use: creates the folder, then deletes auth_*.log files last
        /// written more than 30 days before now.
        /// </summary>
        static AuthLogger()
        {
            try
            {
                Directory.CreateDirectory(LogDir);
                foreach (var f in Directory.GetFiles(LogDir, "auth_*.log"))
                {
                    if (File.GetLastWriteTime(f) < DateTime.Now.AddDays(-30))
                        File.Delete(f);
                }
            }
            catch { }
        }

        public static void AuthInfo(string message) => Write("AUTH", "INFO", message);
        public static void AuthWarn(string message) => Write("AUTH", "WARN", message);
        public static void AuthError(string message) => Write("AUTH", "ERROR", message);
        public static void ConnInfo(string message) => Write("CONN", "INFO", message);
        public static void ConnWarn(string message) => Write("CONN", "WARN", message);
        public static void ConnError(string message) => Write("CONN", "ERROR", message);

        public static string MaskToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return "(none)";
            // Example: "abcdefghij" becomes "abcdef…(len=10)"; a token of six characters or fewer
            // is written in full before the length.
            var head = token.Length <= 6 ? token : token.Substring(0, 6);
            return $"{head}…(len={token.Length})";
        }

        private static void Write(string category, string level, string message)
        {
            try
            {
                lock (_lock)
                {
                    // Recreated on each write, so a folder removed after startup comes back; the
                    // date in the file name moves lines to a new file once the local date changes.
                    Directory.CreateDirectory(LogDir);
                    var path = Path.Combine(LogDir, $"auth_{DateTime.Now:yyyy-MM-dd}.log");
                    var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{category}] [{level}] {message}{Environment.NewLine}";
                    File.AppendAllText(path, line);
                }
            }
            catch { }
        }
    }
}
