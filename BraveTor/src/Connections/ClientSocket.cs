/*
 * AsynchronousClient connects to a server either in plain text, through BeginConnect, BeginSend
 * and BeginReceive coordinated by static ManualResetEvents, or over TLS, with a blocking handshake
 * and a Task-based read loop. Both paths push each received chunk through ReceiveDataEvent into a
 * reassembly buffer, which cuts out framed packets and dispatches them by message type; most types
 * must first pass an XOR check byte. setClient stores the target, StartClient connects, sends a
 * fixed opening packet and starts the view model's timer, and StopClient with CleanupSocket tears
 * down either path. SOLDERAQueryClient is a lazily created singleton that sends length-prefixed
 * UTF-8 queries over one stream guarded by a semaphore and reads length-prefixed replies,
 * splitting SELECT results into rows and fields.
 */
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.Protocol;
using BraveTor.ViewModels.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BraveTor.Connections
{
    public class AsynchronousClient
    {
        /// <summary>
        /// Raised with the reused read buffer and the count of valid bytes in it; handlers must
        /// copy what they need before returning, because the next read overwrites the same array.
        /// </summary>
        public delegate void ReceiveDataEventHandler(byte[] data, int bytesRead);
        public event ReceiveDataEventHandler ReceiveDataEvent;

        public Socket client;
        private IPEndPoint remoteEP;

        internal string ip;
        internal int port;

        /// <summary>
        /// Static, so these three events are shared by every AsynchronousClient instance;
        /// connectDone gates the plain connect, sendDone the plain send, and receiveDone the short
        /// wait that follows it.
        /// </summary>
        private static ManualResetEvent connectDone = new ManualResetEvent(false);
        private static ManualResetEvent sendDone = new ManualResetEvent(false);
        private static ManualResetEvent receiveDone = new ManualResetEvent(false);

        // 접속 시도 진입 가드 — "StartClient 진행 중" 플래그
        private int _isConnecting = 0;

        // 평문 수신 루프가 돌고 있는 소켓 (소켓당 수신 루프 1개)
        private Socket _receivingSocket;

        // TLS 핸들 (useSsl=true 시 채움,평문이면 미사용)
        private SslStream _ssl;
        private NetworkStream _netStream;
        /// <summary>
        /// Set by setClient and read by StartClient and SendFromClient to pick the TLS path or the
        /// plain path.
        /// </summary>
        internal bool _useSsl = false;
        /// <summary>
        /// Cancelled by CleanupSocket to end the TLS read loop; StartReadLoop creates a new source
        /// for each loop it starts.
        /// </summary>
        private CancellationTokenSource _readCts;

        // --- 수신 스트림 재조립 버퍼 (TLS/TCP 경로 공통) ---
        // 수신 버퍼 1024 는 패킷을 쪼개 올 수 있다 → 들어온 바이트를 쌓아두고
        // 헤더(0xFE 0xCA | msg | len) 확인 후 4+len 완성분 단위로만 파싱.
        private readonly List<byte> _recvBuffer = new List<byte>();

        // SslStream.Write/Flush 동시호출 시 TLS 레코드 인터리빙 방지용 1-slot 직렬 lock.
        // 둘 이상의 스레드(WPF 인증 스레드 vs DispatcherTimer CheckConnect)가 동시에
        // Send 하면 TLS 레코드가 깨져 Read 가 예외 → 앱 종료. 평문은 Socket.Send 가 thread-safe.
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Receives server text messages and owns mTimer, which this class starts after connecting
        /// and stops in StopClient.
        /// </summary>
        MainWindowViewModel mainWindowViewModel;

        public AsynchronousClient(MainWindowViewModel _mainWindowViewModel)
        { 
            this.mainWindowViewModel = _mainWindowViewModel;
        }

        /// <summary>
        /// Parsing repeats until TryParseOnePacket reports no progress, so one read carrying two
        /// whole packets dispatches both and leaves any partial tail for the next read.
        /// </summary>
        private void AsynchronousClient_ReceiveDataEvent(byte[] data, int bytesRead)
        {
            // 도착한 bytesRead 바이트만 누적 (data 전체는 1024 버퍼 — 뒤엣이 섞이면 CRC 불일치)
            for (int i = 0; i < bytesRead; i++)
                _recvBuffer.Add(data[i]);
            while (TryParseOnePacket()) ;
        }

        /// <summary>
        /// Returns true when it consumed bytes, either a whole packet or one stray byte, so the
        /// caller loops again, and false when it must wait for more data. Example: FE CA 01 05
        /// followed by five bytes is a 9-byte packet; with only 7 bytes buffered it returns false
        /// and keeps them.
        /// </summary>
        private bool TryParseOnePacket()
        {
            // 헤더(4바이트: ident(2: 254,202) + msgType + dataLen) 전에는 파싱 안 함
            if (_recvBuffer.Count < 4)
                return false;
            if (_recvBuffer[0] != 0xFE || _recvBuffer[1] != 0xCA)
            {
                // STX 불일치 — 스트림 정렬 깨짐. 바이트를 버퍼에서 버리고 재정렬(파싱 안 함)
                _recvBuffer.RemoveAt(0);
                return true;
            }
            int nDataLen = _recvBuffer[3];
            int totalLen = 4 + nDataLen;        // 전체 패킷 길이 = 4 + dataLen
            if (_recvBuffer.Count < totalLen)
                return false; // 패킷이 아직 덜 왔음 — 다음 수신까지 대기
            // The packet is copied out before removal, so RecvComplete works on its own array
            // while the buffer shifts down to the next packet's first byte.
            byte[] packet = _recvBuffer.GetRange(0, totalLen).ToArray();
            _recvBuffer.RemoveRange(0, totalLen);
            RecvComplete(packet, totalLen);
            return true;
        }

        /// <summary>
        /// Dispatches one framed packet by the message-type byte at index 2 to the matching packet
        /// class; for most types this happens only when the last byte equals the XOR of all bytes
        /// before it. Every path returns 1, and unknown types are dropped silently.
        /// </summary>
        private int RecvComplete(byte[] buffer, int nLen)
        {
            if (buffer[2] == 1)
            {
                //sensor response
                if (buffer[nLen - 1] == CalcFCS(buffer, nLen - 1))
                {
                    SOLDERAServer2ClientASN40X asn40xServerPacket = new SOLDERAServer2ClientASN40X(buffer);

                    asn40xServerPacket.UpdateSensorUI();
                }

                return 1;
            }
            else if (buffer[2] == 2)
            {
                //ASN200/400 - reuqest logging

                if (buffer[nLen - 1] == CalcFCS(buffer, nLen - 1))
                {
                    // Index 18 is read for this message type, so such a packet has at least 19
                    // bytes, which means a data length of 15 or more.
                    if (buffer[18] == 0x06) // sensor type FIXALIGN
                    {
                        // Bytes 10 to 13 form a big-endian 32-bit number; for example 01 37 47 80
                        // gives 0x01374780 = 20,400,000, the lowest value of the first range
                        // below. A value in neither range is dropped.
                        UInt32 sensorMac = 0;
                        sensorMac += (UInt32)buffer[10] << 24;
                        sensorMac += (UInt32)buffer[11] << 16;
                        sensorMac += (UInt32)buffer[12] << 8;
                        sensorMac += (UInt16)buffer[13];
                        //LSN200 Fix Align sensor
                        if (sensorMac >= 20400000 && sensorMac < 20700000)
                        {
                            SOLDERAServer2ClientLSN20X lsn20xServerPacket = new SOLDERAServer2ClientLSN20X(buffer);
                            lsn20xServerPacket.UpdateSensorUI();
                        }
                        else if (sensorMac >= 40400000 && sensorMac < 40700000)
                        {
                            //LSN400 Low power Fix Align sensor
                            if (buffer[3] == 0x24) //Low Power sensor
                            {
                                // Index 3 is the data length, so 0x24 means 36 data bytes and a
                                // 40-byte packet; any other length in this range goes to the
                                // parser in the else branch.
                                SOLDERAServer2ClientLSN40XL lsn40xlServerPacket = new SOLDERAServer2ClientLSN40XL(buffer);
                                lsn40xlServerPacket.UpdateSensorUI();
                            }
                            else
                            {
                                SOLDERAServer2ClientLSN40X lsn40xServerPacket = new SOLDERAServer2ClientLSN40X(buffer);
                                lsn40xServerPacket.UpdateSensorUI();
                            }
                        }
                    }
                    else
                    {
                        // Any sensor type other than 0x06 goes to this parser, whatever number
                        // bytes 10 to 13 hold.
                        SOLDERAServer2ClientASN40XM asn40xmServerPacket = new SOLDERAServer2ClientASN40XM(buffer);
                        asn40xmServerPacket.UpdateSensorUI();
                    }
                }
                
                return 1;
            }
            else if (buffer[2] == 6)
            {
                //auto enable/disable response
                SOLDERAServer2ClientASN40XA asn40xAServerPacket = new SOLDERAServer2ClientASN40XA(buffer);
                // Types 6 and 134 reach their parsers without the FCS comparison that the other
                // types use.
                asn40xAServerPacket.UpdateSensorUI();
                return 1;
            }
            else if (buffer[2] == 161)
            {
                //param resquest response
                if (buffer[nLen - 1] == CalcFCS(buffer, nLen - 1))
                {
                    SOLDERAServer2ClientSensorACK sensorAckServerPacket = new SOLDERAServer2ClientSensorACK(buffer);
                    sensorAckServerPacket.UpdateSensor();
                }

                return 1;
            }
            else if (buffer[2] == 162)
            {
                if (buffer[nLen - 1] == CalcFCS(buffer, nLen - 1))
                {
                    // Drops the 4-byte header and the trailing FCS byte; e.g. a 12-byte packet
                    // yields the 7 text bytes at indexes 4 to 10.
                    string strMsg = ByteToString(buffer.Skip(4).Take(nLen - 5).ToArray());
                    if (mainWindowViewModel != null)
                    {
                        mainWindowViewModel.ReceiveServerMessage(strMsg);
                    }
                    
                    return 1;
                }
            }
            else if (buffer[2] == 130)
            {
                //global wind response
                if (buffer[nLen - 1] == CalcFCS(buffer, nLen - 1))
                {
                    SOLDERAServer2ClientGW gwServerPacket = new SOLDERAServer2ClientGW(buffer);
                    gwServerPacket.UpdateGateWayUI();
                }

                
                return 1;
            }
            else if (buffer[2] == 134)
            {
                //response of set wind on
                SOLDERAServer2ClientGWA gwaServerPacket = new SOLDERAServer2ClientGWA(buffer);
                gwaServerPacket.UpdateGateWayUI();
            }

            return 1;
        }

        /// <summary>
        /// XOR of the first cnt bytes; for 01 02 03 it gives 00, since 01^02 = 03 and 03^03 = 00.
        /// Callers pass nLen - 1, so the trailing FCS byte itself is excluded.
        /// </summary>
        public byte CalcFCS(byte[] data, int cnt)
        {
            byte fcs = 0;
            int i;
            for (i = 0; i < cnt; i++)
            {
                fcs = (byte)(fcs ^ data[i]);
            }
            return fcs;
        }

        /// <summary>
        /// Validates and stores the target without connecting; on any invalid input it returns
        /// false and leaves ip, port and _useSsl unchanged. Port 0 passes the range check, and any
        /// text that Uri.CheckHostName accepts as a DNS name passes as a host.
        /// </summary>
        public bool setClient(string strIP, string strPort, bool useSsl = false)
        {
            //IP address
            if (string.IsNullOrWhiteSpace(strIP) || string.IsNullOrWhiteSpace(strPort))
                return false;

            bool isIP = IPAddress.TryParse(strIP, out IPAddress address);
            bool isDomain = Uri.CheckHostName(strIP) != UriHostNameType.Unknown;
            if (!isIP && !isDomain)
                return false;

            //Port number
            if (!int.TryParse(strPort, out int port))
                return false;

            if (port < 0 || port > 65535)
                return false;

            ip = strIP;
            this.port = port;
            _useSsl = useSsl;
            return true;
        }
        
        /// <summary>
        /// Connects to the target stored by setClient and starts receiving; without setClient the
        /// DNS lookup throws. Returns at once when the socket is still connected or another call is
        /// already connecting, so a concurrent caller does not wait for that attempt's result.
        /// </summary>
        public void StartClient()
        {
            // 이미 연결돼 있으면 재호출 무시 (좀비 누적 방지)
            // client.Connected 는 RST/FIN 받으면 즉시 false 로 갱신됨
            if (client != null && client.Connected)
            {
                return;
            }

            // CAS 진입 가드 — 동시 진입(메인 버튼 + 자동 재시도 등) 시 2개의 소켓 생성 방지
            if (Interlocked.Exchange(ref _isConnecting, 1) == 1)
            {
                return;
            }

            // A DNS lookup throws when the name has no IPv4 address, because First finds no match;
            // the catch below then cleans up and rethrows.
            try
            {
                // IP 주소 파싱
                if (!IPAddress.TryParse(ip, out IPAddress ipAddress))
                {
                    // 도메인 이름이면 첫 번째 IPv4 반환
                    ipAddress = Dns.GetHostEntry(ip).AddressList
                        .First(a => a.AddressFamily == AddressFamily.InterNetwork);
                }

                remoteEP = new IPEndPoint(ipAddress, port);

                // Must run before the new socket is assigned, since CleanupSocket closes whatever
                // client currently holds.
                CleanupSocket(); // 이전 소켓이 있으면 정리

                client = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                if (_useSsl) // TLS — 동기 connect + AuthenticateAsClient(TLS1.2/1.3)
                {
                    client.Connect(remoteEP);
                    // ownsSocket false means disposing the stream leaves the socket open, which is
                    // why CleanupSocket closes client separately.
                    _netStream = new NetworkStream(client, ownsSocket: false);
                    _ssl = new SslStream(_netStream, leaveInnerStreamOpen: false);
                    // Blocks the calling thread through the handshake. targetHost is the
                    // configured host text, checked against the server certificate by default
                    // validation because no callback is supplied; a failure throws into the catch
                    // below.
                    _ssl.AuthenticateAsClient(
                        targetHost: ip,
                        clientCertificates: null,
                        enabledSslProtocols: SslProtocols.Tls12 | SslProtocols.Tls13,
                        checkCertificateRevocation: false);
                    // 수신 데이터 핸들러 등록 (중복 등록 방지)
                    ReceiveDataEvent -= AsynchronousClient_ReceiveDataEvent;
                    ReceiveDataEvent += AsynchronousClient_ReceiveDataEvent;
                    AuthLogger.ConnInfo($"SC Server TLS connected ({ip}:{port})");

                    // Started after the handler was subscribed just above, so no chunk the loop
                    // reads is raised with no handler attached.
                    StartReadLoop(); // TLS 수신 루프 시작

                    // The same fixed opening packet that ConnectCallback sends on the plain path.
                    byte[] sendData = new byte[] { 0xCA, 0x41, 0x00, 0x00, 0x00, 0x02, 0xF1, 0x03 };

                    SendFromClient(sendData, sendData.Length);

                    if (mainWindowViewModel.mTimer.IsEnabled == false)
                    {
                        mainWindowViewModel.mTimer.Start();
                    }
                }
                else // 평문: 기존 비동기 방식 유지
                {// 비동기 방식으로 서버에 접속합니다.
                    // Reset before BeginConnect, so the wait below blocks until this attempt's
                    // callback signals, whether it succeeds or fails.
                    connectDone.Reset();
                    client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
                    connectDone.WaitOne(); // BeginConnect 호출 후 Accept 되기 전까지 멈춰있음.

                    ReceiveDataEvent -= AsynchronousClient_ReceiveDataEvent;
                    ReceiveDataEvent += AsynchronousClient_ReceiveDataEvent;
                }
            }
            catch
            {
                // Closes any half-built socket or TLS stream before the exception reaches the
                // caller; the finally still clears the guard afterwards.
                CleanupSocket();
                throw;
            }
            finally
            {
                // 접속 시도가 끝났으니 가드 해제
                Interlocked.Exchange(ref _isConnecting, 0);
            }
        }

        /// <summary>
        /// Runs on an I/O thread once BeginConnect finishes. connectDone is set before the opening
        /// packet is sent, so StartClient resumes while this send and its waits still run here.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                Socket handler = (Socket)ar.AsyncState;
                handler.EndConnect(ar);

                connectDone.Set();
                AuthLogger.ConnInfo($"SC Server connected ({ip}:{port})");

                #region 접속 요청(Send CheckConnect)
                byte[] sendData = new byte[] { 0xCA, 0x41, 0x00, 0x00, 0x00, 0x02, 0xF1, 0x03 };

                SendFromClient(sendData, sendData.Length);
                #endregion

                if (mainWindowViewModel.mTimer.IsEnabled == false)
                {
                    mainWindowViewModel.mTimer.Start();
                }
            }
            catch (Exception ex)
            {
                // BeginConnect 실패 시 connectDone 미해제로 상위 StartClient 의 WaitOne 무한 대기 방지
                connectDone.Set();
                AuthLogger.ConnError($"SC Server connect error ({ip}:{port}): {ex.Message}");
                // Also detaches the packet handler and closes the socket, leaving client null for
                // the next StartClient.
                StopClient();
            }
        }

        /// <summary>
        /// Stops mTimer, detaches the packet handler and closes both transports; it runs from
        /// callers and also from ConnectCallback on an I/O thread.
        /// </summary>
        public void StopClient()
        {
            // 연결 끊김 시 타이머도 중지
            AuthLogger.ConnInfo($"SC Server StopClient ({ip}:{port})");
            if (mainWindowViewModel.mTimer.IsEnabled == true)
            {
                mainWindowViewModel.mTimer.Stop();
            }

            ReceiveDataEvent -= AsynchronousClient_ReceiveDataEvent;

            // 평문/TLS 양쪽 모두 정리하는 완전 soft disconnect
            CleanupSocket();
        }

        /// <summary>
        /// Each step has its own try, so one failure cannot skip the rest. Order matters:
        /// cancelling ends the TLS read loop, disposing _ssl also closes _netStream because
        /// leaveInnerStreamOpen is false, and the socket is shut down and closed last because
        /// neither stream owns it.
        /// </summary>
        private void CleanupSocket()
        {
            // TLS 핸들 정리 (대칭)
            try { _readCts?.Cancel(); } catch { }
            try { _readCts = null; } catch { }
            try { _ssl?.Dispose(); } catch { }
            try { _ssl = null; } catch { }
            try { _netStream?.Dispose(); } catch { }
            try { _netStream = null; } catch { }

            try
            {
                if (client != null)
                {
                    try { if (client.Connected) client.Shutdown(SocketShutdown.Both); }
                    catch { }
                    client.Close();
                    client.Dispose();
                    client = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends one packet on whichever path setClient chose. TLS writes are serialised by
        /// _writeLock, and their errors are only logged. The plain path blocks until SendCallback
        /// signals, starts the socket's receive loop only if it is not already running, then waits
        /// on receiveDone for at most 1000 ticks, which is 0.1 ms.
        /// </summary>
        public void SendFromClient(byte[] sendData, int length)
        {
            if (_useSsl) // TLS — Socket.Send 대신 SslStream (동기 Write 후 Flush, 응답은 수신 루프에서 처리)
            {
                // TLS 레코드 인터리빙 방지 — 다중 스레드(WPF 인증 vs 자동갱신 타이머) 직렬화
                _writeLock.Wait();
                try
                {
                    _ssl.Write(sendData, 0, length);
                    _ssl.Flush();
                }
                catch (Exception ex)
                {
                    AuthLogger.ConnError("SC Server TLS send error: " + ex.Message);
                }
                finally
                {
                    _writeLock.Release();
                }
                return;
            }
            // 평문: 기존 Send + ManualResetEvent 대기 + Receive 경로 유지
            sendDone.Reset();
            Send(client, sendData, length);
            sendDone.WaitOne();
            // Exchange stores client and returns the previous value, so the first send on a new
            // socket starts Receive and later sends on the same socket skip it.
            if (Interlocked.Exchange(ref _receivingSocket, client) != client)
                Receive(client);
            receiveDone.WaitOne(new TimeSpan(1000));
        }

        // TLS 수신 루프 — client.Receive 대체
        private void StartReadLoop()
        {
            // Reads up to 1024 bytes at a time on a pool thread and raises ReceiveDataEvent for
            // each chunk; the loop ends on cancellation, on a zero-byte read when the server
            // closes, or on an error, which is logged.
            _readCts = new CancellationTokenSource();
            var token = _readCts.Token;

            _ = Task.Run(async () =>
            {
                var buf = new byte[1024];
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        int n = await _ssl.ReadAsync(buf, 0, buf.Length, token);
                        if (n <= 0) break;
                        // The event is raised before the next read starts, so reusing buf works
                        // only because the handler copies the bytes synchronously.
                        ReceiveDataEvent?.Invoke(buf, n);
                    }
                }
                catch (OperationCanceledException) { /* normal cancel on StopClient */ }
                catch (Exception ex)
                {
                    AuthLogger.ConnError("SC Server TLS read loop error: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Starts the plain receive loop on this socket; if BeginReceive throws, _receivingSocket
        /// is cleared only while it still points at this socket, so the next send can try again.
        /// </summary>
        private void Receive(Socket client)
        {
            try
            {
                StateObject state = new StateObject();
                state.workSocket = client;
                client.BeginReceive(state.buffer, 0, 1024, 0, new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                AuthLogger.ConnError("SC Server receive setup error: " + e.Message);
                Interlocked.CompareExchange(ref _receivingSocket, null, client);
            }
        }

        /// <summary>
        /// Each callback raises ReceiveDataEvent and at once re-arms BeginReceive on the same
        /// StateObject. This forms a loop that lasts until the peer closes with 0 bytes or an error
        /// occurs; both cases free _receivingSocket and set receiveDone.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                int bytesRead = client.EndReceive(ar);

                if (bytesRead > 0)
                {
                    ReceiveDataEvent?.Invoke(state.buffer, bytesRead);
                    client.BeginReceive(state.buffer, 0, 1024, 0, new AsyncCallback(ReceiveCallback), state);
                }
                else
                {
                    Interlocked.CompareExchange(ref _receivingSocket, null, client);
                    receiveDone.Set();
                }

            }
            catch (Exception ex)
            {
                AuthLogger.ConnError("SC Server receive error: " + ex.Message);
                Interlocked.CompareExchange(ref _receivingSocket, null, ((StateObject)ar.AsyncState).workSocket);
                receiveDone.Set();
            }
        }

        /// <summary>
        /// Begins an asynchronous send; sendDone is set either by SendCallback or here on a
        /// synchronous failure, so the WaitOne in SendFromClient returns in both cases.
        /// </summary>
        private void Send(Socket client, byte[] sendData, int length)
        {
            try
            {
                client.BeginSend(
                    sendData,
                    0,
                    length,
                    0,
                    new AsyncCallback(SendCallback),  
                    client); 
            }
            catch (Exception e)
            {
                AuthLogger.ConnError("SC Server send error: " + e.Message);
                sendDone.Set();
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;
                client.EndSend(ar);
                sendDone.Set();
            }
            catch (Exception e)
            {
                AuthLogger.ConnError("SC Server send callback error: " + e.Message);
                sendDone.Set();
            }
        }

        /// <summary>
        /// Decodes with Encoding.Default, the platform default encoding, whereas the query client
        /// uses UTF-8.
        /// </summary>
        private string ByteToString(byte[] byteVal)
        {
            return Encoding.Default.GetString(byteVal);
        }
    }

    /// <summary>
    /// Lazy singleton over one query connection. The constructor is public; _client, _ip, _port and
    /// _useSsl are static and shared by every instance, while _stream and _streamLock belong to
    /// each instance.
    /// </summary>
    public class SOLDERAQueryClient
    {
        private static readonly Lazy<SOLDERAQueryClient> instance = new Lazy<SOLDERAQueryClient>(() => new SOLDERAQueryClient());

        public static SOLDERAQueryClient Instance => instance.Value;

        internal static TcpClient _client;
        private System.IO.Stream _stream; // 평문/TLS 통합 스트림 (NetworkStream or SslStream)
        // 스트림 Write/Read 직렬화 lock (인터리빙 방지)
        private readonly System.Threading.SemaphoreSlim _streamLock = new System.Threading.SemaphoreSlim(1, 1);

        internal static string _ip = "";
        internal static int _port = 0;
        internal static bool _useSsl = false; // 기본 false=평문

        public SOLDERAQueryClient() { }

        /// <summary>
        /// Same validation as AsynchronousClient.setClient, but the accepted values go into static
        /// fields shared by all instances.
        /// </summary>
        internal bool setQueryClient(string strIP, string strPort, bool useSsl = false)
        {
            //IP address
            if (string.IsNullOrWhiteSpace(strIP) || string.IsNullOrWhiteSpace(strPort))
            {
                return false;
            }

            bool isIP = IPAddress.TryParse(strIP, out IPAddress address);
            bool isDomain = Uri.CheckHostName(strIP) != UriHostNameType.Unknown;

            if (!isIP && !isDomain)
            {
                return false;
            }

            //Port number
            if (!int.TryParse(strPort, out int port))
            {
                return false;
            }

            if (port < 0 || port > 65535)
            {
                return false;
            }

            _ip = strIP;
            _port = port;
            _useSsl = useSsl;

            return true;
        }
        /// <summary>
        /// Requires setQueryClient first. Each call replaces _client with a new TcpClient. With
        /// TLS, the handshake uses _ip as the target host and default certificate validation; any
        /// failure is logged, Disconnect runs and the call returns false.
        /// </summary>
        internal async Task<bool> TryConnectAsync()
        {
            try
            {
                _client = new TcpClient();
                await _client.ConnectAsync(_ip, _port);

                Stream rawStream = _client.GetStream();

                if (_useSsl)
                {
                    // TLS1.2/1.3 으로 서버와 연결
                    var ssl = new System.Net.Security.SslStream(rawStream, leaveInnerStreamOpen: false);
                    await ssl.AuthenticateAsClientAsync(new System.Net.Security.SslClientAuthenticationOptions
                    {
                        TargetHost = _ip,
                        EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13
                    });
                    _stream = ssl;
                }
                else
                {
                    _stream = rawStream;
                }

                AuthLogger.ConnInfo($"DSDB Proxy Server connected ({_ip}:{_port}, ssl={_useSsl})");
                return true;
            }
            catch(Exception ex)
            {
                AuthLogger.ConnError($"DSDB Proxy Server connect error ({_ip}:{_port}, ssl={_useSsl}): {ex.Message}");
                Disconnect();
                return false;
            }
        }
        internal void Disconnect()
        {
            if (_client != null)
                _client.Close();
            if (_stream != null)
                _stream.Close();
        }
        // SELECT 쿼리 실행 + 결과를 2차원 리스트로 반환
        internal async Task<List<List<string>>> TrySelectQuery(string selectQuery)
        {
            // The wire format in both directions is a 4-byte little-endian length followed by a
            // UTF-8 body; e.g. "SELECT 1" is sent as 08 00 00 00 followed by its 8 bytes. Returns
            // an empty list for a null stream, an empty query, a closed connection, a short body,
            // an [ERROR] or [OK] reply, or an exception.
            var result = new List<List<string>>();
            if (_stream == null)
                return result;
            if (string.IsNullOrEmpty(selectQuery))
                return result;

            // Waits for any other query on this instance, so its request and reply are never
            // interleaved with another's; the finally releases the lock on every return path.
            await _streamLock.WaitAsync();
            try
            {
                // 1. 쿼리 문자열을 UTF-8 바이트 배열로 변환
                byte[] queryBytes = Encoding.UTF8.GetBytes(selectQuery);

                // 2. 쿼리 길이(4바이트)를 Little-Endian으로 변환
                byte[] lengthPrefix = BitConverter.GetBytes(queryBytes.Length);
                // Big-Endian 시스템이면 Little-Endian으로 바꿔줌
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(lengthPrefix);

                // 3. [길이][쿼리 본문] 합쳐서 전송
                byte[] sendBuf = new byte[lengthPrefix.Length + queryBytes.Length];
                Buffer.BlockCopy(lengthPrefix, 0, sendBuf, 0, lengthPrefix.Length);
                Buffer.BlockCopy(queryBytes, 0, sendBuf, lengthPrefix.Length, queryBytes.Length);

                await _stream.WriteAsync(sendBuf, 0, sendBuf.Length);

                // 4. 응답 CSV 수신 처리 (같은 형식: [길이][응답 CSV])
                // 4-1. 응답 길이(4바이트) 받기
                byte[] respLenBuf = new byte[4];
                int lenRead = await _stream.ReadAsync(respLenBuf, 0, 4);
                if (lenRead == 0)
                    return result; // 연결 종료/유휴 — 빈 결과
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(respLenBuf);
                int respLength = BitConverter.ToInt32(respLenBuf, 0);

                // 4-2. 응답 본문(CSV) 전부 읽기 (TCP 경로라 부분 read 가능 — 반드시 누적)
                byte[] respBuf = await ReadPayloadAsync(respLength);
                if (respBuf == null)
                    return result;

                // 쿼리 결과 문자열
                string response = Encoding.UTF8.GetString(respBuf);

                // SELECT 결과는 CSV여야 한다. 프로토콜 표식이면 빈 결과로 종료
                // (부분 일치가 아닌 접두 일치로 판정)
                if (response.StartsWith("[ERROR]") || response.StartsWith("[OK]"))
                {
                    return result;
                }

                string[] rows = response.Split('\u001E', StringSplitOptions.RemoveEmptyEntries);
                foreach (string row in rows)
                {
                    string[] columns = row.Split('\u001F');  // US (0x1F) = field separator 기준
                    result.Add(new List<string>(columns));
                }

                // 설계 기준: SELECT 결과를 항상 리턴. 완벽한 형식이 아니어도 리턴.
                return result;
            }
            catch (Exception ex)
            {
                AuthLogger.ConnError($"DSDB Proxy Server select failed ({_ip}:{_port}): {ex.Message}");
                // A failed select closes the connection, whereas TryExecuteQuery only logs.
                Disconnect();
            }
            finally
            {
                _streamLock.Release();
            }

            return result; // 실패 시 빈 결과 리턴, 설계 기준 오류 없이 리턴
        }


        /// <summary>
        /// Returns 1 when a reply arrives that does not start with [ERROR], so an [OK] reply counts
        /// as success; returns -1 for a null stream, an empty query, a closed connection, a
        /// truncated reply, an [ERROR] reply or an exception.
        /// </summary>
        internal async Task<int> TryExecuteQuery(string executeQuery)
        {
            int execute_error = -1;

            if (_stream == null)
                return execute_error;
            if (string.IsNullOrEmpty(executeQuery))
                return execute_error;

            // 스트림 Write/Read 인터리빙 방지 (TrySelectQuery 와 동일 _streamLock)
            await _streamLock.WaitAsync();
            try
            {
                // 1. 쿼리 문자열을 UTF-8 바이트 배열로 변환
                byte[] queryBytes = Encoding.UTF8.GetBytes(executeQuery);

                // 2. 쿼리 길이(4바이트)를 Little-Endian으로 변환
                byte[] lengthPrefix = BitConverter.GetBytes(queryBytes.Length);
                // Big-Endian 시스템이면 Little-Endian으로 바꿔줌
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(lengthPrefix);

                // 3. [길이][쿼리 본문] 합쳐서 전송
                byte[] sendBuf = new byte[lengthPrefix.Length + queryBytes.Length];
                Buffer.BlockCopy(lengthPrefix, 0, sendBuf, 0, lengthPrefix.Length);
                Buffer.BlockCopy(queryBytes, 0, sendBuf, lengthPrefix.Length, queryBytes.Length);

                await _stream.WriteAsync(sendBuf, 0, sendBuf.Length);

                // 4. 프록시 응답(4바이트 길이 + 본문) 전부 수신 후 에러 판정
                byte[] respLenBuf = new byte[4];
                int lenRead = await _stream.ReadAsync(respLenBuf, 0, 4);
                if (lenRead == 0)
                    return execute_error; // 연결 종료/유휴 — 실패로 판정
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(respLenBuf);
                int respLength = BitConverter.ToInt32(respLenBuf, 0);
                byte[] respBuf = await ReadPayloadAsync(respLength);
                if (respBuf == null)
                    return execute_error;
                if (Encoding.UTF8.GetString(respBuf).StartsWith("[ERROR]"))
                    return execute_error;

                execute_error = 1;
                return execute_error; // 성공 시 1 리턴
            }
            catch (Exception ex)
            {
                AuthLogger.ConnError($"DSDB Proxy Server execute failed ({_ip}:{_port}): {ex.Message}");
                return execute_error; // -1 리턴
            }
            finally
            {
                _streamLock.Release();
            }
        }

        // 응답 본문을 도착한 만큼만 누적해 읽는다. 스트림이 먼저 끝나면 null.
        private async Task<byte[]> ReadPayloadAsync(int length)
        {
            // A negative length throws InvalidDataException, which the callers' catch blocks turn
            // into their failure results.
            if (length < 0)
                throw new System.IO.InvalidDataException("Invalid response length: " + length);

            using var ms = new System.IO.MemoryStream();
            // The chunk is capped at 81920 bytes; a length of 0 gives an empty chunk, skips the
            // loop and returns an empty array. Example: 200000 bytes take at least three reads of
            // 81920, 81920 and 36160.
            byte[] chunk = new byte[Math.Min(length, 81920)];
            int remaining = length;
            while (remaining > 0)
            {
                int readCount = await _stream.ReadAsync(chunk, 0, Math.Min(chunk.Length, remaining));
                // The stream ended before length bytes arrived; null tells the caller to return
                // its failure value.
                if (readCount == 0)
                    return null;
                ms.Write(chunk, 0, readCount);
                remaining -= readCount;
            }
            return ms.ToArray();
        }
    }
}
