// Stand-in for the SC server that BraveTor's AsynchronousClient (Connections/ClientSocket.cs) connects to.
// Usage: ScServer <port> [frames-file]
// Listens on 127.0.0.1:<port> (plain TCP), keeps each client connection open and logs, in hex, every frame
// the client sends (CA 41 check-connect and keep-alive, A7 CA command frames). It sends the frames it is
// given, one frame per line of hex ("#" starts a comment line): the lines of [frames-file] to each client
// once that client's check-connect has arrived, and every line read from standard input to all connected
// clients at once (e.g. `tail -f frames.txt | ScServer 40001` pushes each line appended to frames.txt).
using System.Net;
using System.Net.Sockets;

class Program
{
    private static readonly List<NetworkStream> Clients = new List<NetworkStream>();

    static async Task<int> Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: ScServer <port> [frames-file]");
            return 2;
        }
        string framesFile = args.Length > 1 ? args[1] : null;

        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Log("LISTEN 127.0.0.1:" + port);

        _ = Task.Run(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                byte[] frame = ParseHex(line);
                if (frame == null) continue;
                lock (Clients)
                {
                    foreach (NetworkStream stream in Clients.ToList())
                        Send(stream, frame);
                }
            }
        });

        while (true)
        {
            TcpClient tcp = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(tcp, framesFile));
        }
    }

    private static async Task Serve(TcpClient tcp, string framesFile)
    {
        string peer = tcp.Client.RemoteEndPoint.ToString();
        NetworkStream stream = tcp.GetStream();
        lock (Clients) Clients.Add(stream);
        Log("CONNECT " + peer);

        List<byte> pending = new List<byte>();
        byte[] buf = new byte[1024];
        bool fileSent = false;
        try
        {
            int n;
            while ((n = await stream.ReadAsync(buf, 0, buf.Length)) > 0)
            {
                pending.AddRange(buf.Take(n));
                int total;
                while ((total = FrameLength(pending)) > 0 && pending.Count >= total)
                {
                    byte[] frame = pending.GetRange(0, total).ToArray();
                    pending.RemoveRange(0, total);
                    Log("RECV " + peer + " " + Describe(frame) + " " + Convert.ToHexString(frame));

                    // The client sends its check-connect right after connecting; the file's frames follow it.
                    if (!fileSent && framesFile != null && frame[0] == 0xCA)
                    {
                        fileSent = true;
                        foreach (string line in File.ReadAllLines(framesFile))
                        {
                            byte[] push = ParseHex(line);
                            if (push != null)
                                lock (Clients) Send(stream, push);
                        }
                    }
                }
                if (total < 0)
                {
                    Log("RECV " + peer + " unframed " + Convert.ToHexString(pending.ToArray()));
                    pending.Clear();
                }
            }
        }
        catch (Exception ex)
        {
            Log("ERROR " + peer + " " + ex.Message);
        }
        lock (Clients) Clients.Remove(stream);
        tcp.Close();
        Log("CLOSED " + peer);
    }

    /// <summary>
    /// Length of the frame at the start of the buffer: CA 41 | u32 BE payload length | payload, or
    /// A7 CA | type | len | data | FCS (4 + len). 0 while the header is incomplete, -1 for an unknown start.
    /// </summary>
    private static int FrameLength(List<byte> b)
    {
        if (b.Count < 2) return 0;
        if (b[0] == 0xCA && b[1] == 0x41)
            return b.Count < 6 ? 0 : 6 + (b[2] << 24 | b[3] << 16 | b[4] << 8 | b[5]);
        if (b[0] == 0xA7 && b[1] == 0xCA)
            return b.Count < 4 ? 0 : 4 + b[3];
        return -1;
    }

    private static string Describe(byte[] f)
    {
        if (f[0] == 0xCA)
            return f.Length > 6 && f[6] == 0xF1 ? "check-connect" : "keep-alive";
        string name = f[2] switch
        {
            0xA1 => "alarm-confirm",
            0xA2 => "sensor-control",
            0xAA => "test-alarm",
            _ => "command-" + f[2].ToString("X2"),
        };
        byte fcs = 0;
        for (int i = 0; i < f.Length - 1; i++) fcs ^= f[i];
        return name + (fcs == f[f.Length - 1] ? " fcs-ok" : " fcs-BAD");
    }

    private static void Send(NetworkStream stream, byte[] frame)
    {
        try
        {
            stream.Write(frame, 0, frame.Length);
            Log("SENT " + Convert.ToHexString(frame));
        }
        catch (Exception ex)
        {
            Log("SEND ERROR " + ex.Message);
        }
    }

    private static byte[] ParseHex(string line)
    {
        string hex = string.Concat(line.Where(c => !char.IsWhiteSpace(c)));
        if (hex.Length == 0 || hex.StartsWith("#")) return null;
        try
        {
            return Convert.FromHexString(hex);
        }
        catch (FormatException)
        {
            Log("BAD HEX LINE " + line);
            return null;
        }
    }

    private static void Log(string msg)
    {
        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg);
    }
}
