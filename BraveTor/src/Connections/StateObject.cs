using System.Net.Sockets;

namespace BraveTor.Connections
{
    /// <summary>
    /// State of one asynchronous receive: the socket and the 1024-byte buffer ClientSocket reads
    /// into.
    /// </summary>
    public class StateObject
    {
        public Socket workSocket = null;
        public byte[] buffer = new byte[1024];
    }
}
