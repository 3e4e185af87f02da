using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace BraveTor.Tests;

/// <summary>
/// The launcher and updater tests run one at a time: the updater stops every process named BraveTor.
/// </summary>
[CollectionDefinition(nameof(Sandbox))]
public class SandboxCollection
{
}

/// <summary>
/// A temporary folder holding HOME (so LocalApplicationData is HOME/.local/share), TMPDIR and an install folder,
/// in which the built launcher and updater run as their user starts them.
/// </summary>
sealed class Sandbox : IDisposable
{
    public readonly string Root = Directory.CreateTempSubdirectory("bravetor-").FullName;
    public readonly Dictionary<string, string> Env = new Dictionary<string, string>();
    private readonly List<Process> servers = new List<Process>();

    public string Home => Path.Combine(Root, "home");
    public string AppData => Path.Combine(Home, ".local", "share", "BraveTor");
    public string InstallDir => Path.Combine(Root, "install");
    public string LogDir => Path.Combine(AppData, "logs");

    public Sandbox()
    {
        Directory.CreateDirectory(AppData);
        Directory.CreateDirectory(InstallDir);
    }

    /// <summary>A file of a built project: the test assembly lies in tests/BraveTor.Tests/bin/CONFIG/TFM/.</summary>
    public static string BuiltFile(string projectDir, string fileName)
    {
        DirectoryInfo testOut = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
        string root = testOut.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        return Path.Combine(root, projectDir, "bin", testOut.Parent.Name, "net10.0", fileName);
    }

    /// <summary>Copies a built program (apphost, dll, runtimeconfig...) into the install folder.</summary>
    public void Install(string projectDir)
    {
        foreach (string file in Directory.GetFiles(Path.GetDirectoryName(BuiltFile(projectDir, "x"))!))
        {
            File.Copy(file, Path.Combine(InstallDir, Path.GetFileName(file)), true);
        }
    }

    public static void WriteScript(string path, string body)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        File.SetUnixFileMode(path, (UnixFileMode)0b111_101_101);
    }

    public void Run(string program, params string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo(program, args);
        info.Environment["HOME"] = Home;
        info.Environment["TMPDIR"] = Root;
        info.Environment.Remove("XDG_DATA_HOME");
        foreach (var pair in Env)
        {
            info.Environment[pair.Key] = pair.Value;
        }

        using Process process = Process.Start(info)!;
        if (!process.WaitForExit(60000))
        {
            process.Kill(true);
            throw new TimeoutException(program);
        }
    }

    /// <summary>Starts the update stand-in on a free loopback port and returns its version.json address.</summary>
    public string ServeUpdates(string folder)
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        ProcessStartInfo info = new ProcessStartInfo(BuiltFile("stubs/UpdateServer", "UpdateServer"), [folder, port.ToString()])
        {
            RedirectStandardOutput = true
        };
        Process server = Process.Start(info)!;
        servers.Add(server);
        Assert.StartsWith("LISTENING", server.StandardOutput.ReadLine());
        return "http://127.0.0.1:" + port + "/update/version.json";
    }

    public string Log => string.Concat(Directory.GetFiles(LogDir).Order().Select(File.ReadAllText));

    /// <summary>Each message stands in the log, in this order.</summary>
    public void AssertLogged(params string[] messages)
    {
        string log = Log;
        int at = 0;
        foreach (string message in messages)
        {
            int found = log.IndexOf(message, at, StringComparison.Ordinal);
            Assert.True(found >= 0, "not logged after position " + at + ": " + message + "\n" + log);
            at = found + message.Length;
        }
    }

    public void Dispose()
    {
        foreach (Process server in servers)
        {
            server.Kill(true);
            server.Dispose();
        }
        Directory.Delete(Root, true);
    }
}
