// Stands in for the update server (https://updates.example/update/ read by the launcher, https://cloud.example/update/ read by the client).
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;

/// <summary>
/// Serves the files of one folder under http://127.0.0.1:PORT/update/ as they are. A folder without its own
/// version.json gets one computed from its files: the version of BraveTor.dll, the SHA-256 of BraveTor.exe/.dll
/// and BraveTorUpdater.exe/.dll, and the url and SHA-256 of the folder's first .zip ("" for a file that is absent).
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: UpdateServer <folder> <port>");
            Environment.Exit(2);
        }

        string folder = Path.GetFullPath(args[0]);
        string prefix = "http://127.0.0.1:" + int.Parse(args[1]) + "/update/";

        using HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();

        Console.WriteLine("LISTENING " + prefix + " : " + folder);

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string name = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath.Substring("/update/".Length));
            string path = Path.Combine(folder, name);

            // A version.json of the folder's own is served as it is, so that it still matches a version.json.sig made over it.
            byte[]? body = File.Exists(path) ? File.ReadAllBytes(path)
                : name == "version.json" ? ComputeVersionJson(folder, prefix)
                : null;

            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
            {
                context.Response.OutputStream.Write(body);
            }
            context.Response.Close();

            Console.WriteLine(context.Response.StatusCode + " " + name);
        }
    }

    static byte[] ComputeVersionJson(string folder, string prefix)
    {
        string? zip = Directory.GetFiles(folder, "*.zip").Order().FirstOrDefault();
        string clientDll = Path.Combine(folder, "BraveTor.dll");

        var info = new Dictionary<string, string>
        {
            ["version"] = File.Exists(clientDll) ? AssemblyName.GetAssemblyName(clientDll).Version?.ToString() ?? "" : "",
            ["url"] = zip == null ? "" : prefix + Uri.EscapeDataString(Path.GetFileName(zip)),
            ["sha256"] = ComputeSHA256(zip),
            ["exe_sha256"] = ComputeSHA256(Path.Combine(folder, "BraveTor.exe")),
            ["dll_sha256"] = ComputeSHA256(clientDll),
            ["updater_exe_sha256"] = ComputeSHA256(Path.Combine(folder, "BraveTorUpdater.exe")),
            ["updater_dll_sha256"] = ComputeSHA256(Path.Combine(folder, "BraveTorUpdater.dll"))
        };

        return JsonSerializer.SerializeToUtf8Bytes(info);
    }

    static string ComputeSHA256(string? path)
    {
        return path != null && File.Exists(path)
            ? Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(path)))
            : "";
    }
}
