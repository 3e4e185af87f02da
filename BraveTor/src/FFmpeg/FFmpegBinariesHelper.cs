/*
 * Locates the native FFmpeg libraries and sets ffmpeg.RootPath and the native search path, which
 * later ffmpeg calls load from. Negative FFmpeg return codes are turned into exceptions carrying
 * FFmpeg's own message text. RTSP camera URLs are also built from a vendor name and connection
 * details.
 */
namespace BraveTor.FFmpeg
{
    using global::FFmpeg.AutoGen;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    public static class FFmpegBinariesHelper
    {
        private const string LD_LIBRARY_PATH = "LD_LIBRARY_PATH";

        [DllImport("kernel32", EntryPoint = "SetDllDirectory", SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        public static void RegisterFFmpegBinaries()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                    var current = Environment.CurrentDirectory;
                    // On Windows, walks from the current directory up through each parent and
                    // takes the first FFmpeg\Plugins folder found. For C:\app\bin it tries
                    // C:\app\bin\FFmpeg\Plugins, then C:\app\FFmpeg\Plugins, then
                    // C:\FFmpeg\Plugins. If none exists, nothing is registered.
                    var probe = Path.Combine("FFmpeg", "Plugins");

                    while (current != null)
                    {
                        var ffmpegBinaryPath = Path.Combine(current, probe);

                        if (Directory.Exists(ffmpegBinaryPath))
                        {
                            RegisterLibrariesSearchPath(ffmpegBinaryPath);
                            return;
                        }

                        if (Directory.GetParent(current) != null)
                        {
                            current = Directory.GetParent(current).FullName;
                        }
                        else
                        {
                            break;
                        }
                    }

                    break;
                case PlatformID.Unix:
                case PlatformID.MacOSX:
                    // On Unix and macOS the current LD_LIBRARY_PATH value becomes the root path;
                    // other platforms register nothing.
                    RegisterLibrariesSearchPath(Environment.GetEnvironmentVariable(LD_LIBRARY_PATH));
                    break;
            }
        }

        private static void RegisterLibrariesSearchPath(string path)
        {
            ffmpeg.RootPath = path;

            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                    // Adds the folder to this process's native DLL search path; the result is not
                    // checked.
                    SetDllDirectory(path);
                    break;
                case PlatformID.Unix:
                case PlatformID.MacOSX:
                    string currentValue = Environment.GetEnvironmentVariable(LD_LIBRARY_PATH);
                    // Appends only when the variable already has a value that does not contain
                    // path as a substring. An empty variable stays unset, and "/usr/lib" counts as
                    // present in "/usr/lib64". Called from RegisterFFmpegBinaries, path is the
                    // variable's own value, so nothing changes.
                    if (string.IsNullOrWhiteSpace(currentValue) == false && currentValue.Contains(path) == false)
                    {
                        string newValue = currentValue + Path.PathSeparator + path;
                        Environment.SetEnvironmentVariable(LD_LIBRARY_PATH, newValue);
                    }
                    break;
            }
        }

        public static unsafe string GetErrorMessage(int errorCode)
        {
            var bufferSize = 1024;
            // av_strerror writes a null-terminated message into this 1024-byte stack buffer, which
            // is read back as ANSI text; its own return code is ignored.
            var pStr = stackalloc byte[bufferSize];
            ffmpeg.av_strerror(errorCode, pStr, (ulong)bufferSize);
            return Marshal.PtrToStringAnsi((IntPtr)pStr);
        }

        /// <summary>
        /// Non-negative codes pass through unchanged, so calls that return a useful value, such as
        /// a stream index, can be checked inline.
        /// </summary>
        public static int ThrowExceptionIfError(this int errorCode)
        {
            if (errorCode < 0) throw new ApplicationException(GetErrorMessage(errorCode));
            return errorCode;
        }

        public static string getCameraUrl(string strID, string strPW, string strIP, int nPort, int nChannel, string strCompany)
        {
            if(strCompany == "씨큐리티에비던스")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/" + nChannel + "/stream2";
            }
            else if(strCompany == "한화시큐리티")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/profile" + nChannel + "/media.smp";
            }
            else if(strCompany == "DIVISYS")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/video" + nChannel;
            }
            else if(strCompany=="영국전자")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/" + nChannel + "/stream2";
            }
            else if (strCompany=="IDIS")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/trackID=" + nChannel;
            }
            else if (strCompany == "Dahua")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/cam/realmonitor?channel=" + nChannel + "&subtype=1";
            }
            else if (strCompany == "웹게이트")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/hsub";
            }
            else if (strCompany == "에스원")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/profile"+ nChannel + "/media.smp";
            }
            else if (strCompany == "엠스톤")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/video"+ nChannel+"?profile=low";
            }
            else if (strCompany == "펜타게이트")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/profile2/media.smp";
            }
            else if (strCompany == "티제이원")
            {
                return "rtsp://" + strID + ":" + strPW + "@" + strIP + ":" + nPort + "/profile2/media.smp";
            }
            else
            {
                return "";
            }

        }

    }
}
