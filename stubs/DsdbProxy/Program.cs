// Stand-in for the DSDB proxy server that BraveTor's SOLDERAQueryClient (Connections/ClientSocket.cs) sends its SQL to.
// Usage: DsdbProxy <address> <port> <PostgreSQL connection string>
// Plain TCP. Each request is [int32 LE length][UTF-8 SQL]; the SQL runs unchanged (autocommit, session zone
// Asia/Seoul) and the answer goes back in the same framing: the rows of the last result set joined by 0x1E,
// fields by 0x1F, NULL as empty text, booleans as True/False; "[OK]" when no statement returns a result set;
// "[ERROR] message" when a statement fails. The connection stays open for the next request.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace DsdbProxy
{
    class Program
    {
        private static string _connString;

        static async Task<int> Main(string[] args)
        {
            if (args.Length < 3 || !IPAddress.TryParse(args[0], out IPAddress address) || !int.TryParse(args[1], out int port))
            {
                Console.Error.WriteLine("usage: DsdbProxy <address> <port> <PostgreSQL connection string>");
                return 2;
            }
            _connString = new NpgsqlConnectionStringBuilder(args[2]) { Timezone = "Asia/Seoul" }.ConnectionString;

            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine("LISTEN " + address + ":" + port);

            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => ServeAsync(client));
            }
        }

        private static async Task ServeAsync(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                NpgsqlConnection conn = null;
                try
                {
                    while (true)
                    {
                        byte[] lengthPrefix = await ReadExactAsync(stream, 4);
                        if (lengthPrefix == null)
                            break;
                        byte[] sqlBytes = await ReadExactAsync(stream, BitConverter.ToInt32(lengthPrefix, 0));
                        if (sqlBytes == null)
                            break;

                        string answer;
                        try
                        {
                            if (conn == null || conn.State != System.Data.ConnectionState.Open)
                            {
                                conn?.Dispose();
                                conn = new NpgsqlConnection(_connString);
                                await conn.OpenAsync();
                            }
                            answer = await RunAsync(conn, Encoding.UTF8.GetString(sqlBytes));
                        }
                        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException)
                        {
                            answer = "[ERROR] " + ex.Message;
                            Console.Error.WriteLine(answer);
                        }

                        byte[] body = Encoding.UTF8.GetBytes(answer);
                        byte[] sendBuf = new byte[4 + body.Length];
                        BitConverter.GetBytes(body.Length).CopyTo(sendBuf, 0);
                        body.CopyTo(sendBuf, 4);
                        await stream.WriteAsync(sendBuf, 0, sendBuf.Length);
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    conn?.Dispose();
                }
            }
        }

        // Runs the whole string as one batch (one implicit transaction, as PostgreSQL's simple query does) and
        // renders its last result set. Values come back in PostgreSQL's text form.
        private static async Task<string> RunAsync(NpgsqlConnection conn, string sql)
        {
            using NpgsqlCommand cmd = new NpgsqlCommand(sql, conn) { AllResultTypesAreUnknown = true };
            using NpgsqlDataReader reader = await cmd.ExecuteReaderAsync();

            string answer = "[OK]";
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                List<string> rows = new List<string>();
                while (await reader.ReadAsync())
                {
                    string[] fields = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (reader.IsDBNull(i))
                            fields[i] = "";
                        else if (reader.GetDataTypeName(i) == "boolean")
                            fields[i] = reader.GetString(i) == "t" ? "True" : "False";
                        else
                            fields[i] = reader.GetString(i);
                    }
                    rows.Add(string.Join('\u001F', fields));
                }
                answer = string.Join('\u001E', rows);
            }
            while (await reader.NextResultAsync());

            return answer;
        }

        private static async Task<byte[]> ReadExactAsync(NetworkStream stream, int length)
        {
            byte[] buf = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = await stream.ReadAsync(buf, read, length - read);
                if (n == 0)
                    return null;
                read += n;
            }
            return buf;
        }
    }
}
