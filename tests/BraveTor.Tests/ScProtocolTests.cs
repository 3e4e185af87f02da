using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using BraveTor.Connections;
using BraveTor.Models;
using BraveTor.Protocol;

namespace BraveTor.Tests;

/// <summary>
/// The SC server's frames through the client's own code (Connections/ClientSocket.cs, Protocol/). AsynchronousClient's
/// constructor and RecvComplete name the WPF MainWindowViewModel and cannot run here: the client is made without its
/// constructor, its reassembly is followed up to the hand-off of a whole frame to RecvComplete, and the decoders that
/// RecvComplete picks by type are run on the same frames.
/// </summary>
public class ScProtocolTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>FE CA | type | len | data | FCS, len counting data and FCS, FCS the XOR of every byte before it.</summary>
    private static byte[] Frame(byte type, params byte[] data)
    {
        byte[] frame = [0xFE, 0xCA, type, (byte)(data.Length + 1), .. data, 0];
        for (int i = 0; i < frame.Length - 1; i++)
        {
            frame[^1] ^= frame[i];
        }
        return frame;
    }

    private static byte[] Be(uint value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];

    private static byte[] AesCbc(byte[] plain, byte[] key, byte[] iv)
    {
        using Aes aes = Aes.Create();
        aes.Key = key;
        return aes.EncryptCbc(plain, iv, PaddingMode.PKCS7);
    }

    private static SOLDERASensorDataObject Sensor(object decoder) =>
        (SOLDERASensorDataObject)decoder.GetType().GetMethod("GetSensor", Private)!.Invoke(decoder, null)!;

    /// <summary>MAC, model and status of a decoded sensor, whatever numeric types the data object gives them.</summary>
    private static (long, string, int) Head(SOLDERASensorDataObject sensor) => ((long)sensor.mac, sensor.type, (int)sensor.status);

    private static AsynchronousClient NewClient()
    {
        AsynchronousClient client = (AsynchronousClient)RuntimeHelpers.GetUninitializedObject(typeof(AsynchronousClient));
        typeof(AsynchronousClient).GetField("_recvBuffer", Private)!.SetValue(client, new List<byte>());
        return client;
    }

    // Reassembly: bytes before an FE CA start are dropped, a split frame waits for its rest, a whole frame (4 + len
    // bytes) leaves the buffer for RecvComplete and the start of the next one waits; only bytesRead bytes of the
    // 1024-byte receive buffer count. RecvComplete drops a frame whose last byte is not CalcFCS of the others.
    [Fact]
    public void Reassembly_DropsForeignBytes_JoinsSplitFrames_CutsAtFourPlusLength()
    {
        AsynchronousClient client = NewClient();
        List<byte> pending = (List<byte>)typeof(AsynchronousClient).GetField("_recvBuffer", Private)!.GetValue(client)!;
        MethodInfo received = typeof(AsynchronousClient).GetMethod("AsynchronousClient_ReceiveDataEvent", Private)!;
        void Receive(byte[] bytes)
        {
            byte[] buffer = Enumerable.Repeat((byte)0xFE, 1024).ToArray();
            bytes.CopyTo(buffer, 0);
            // RecvComplete, reached by a whole frame, stops on its WPF types here.
            _ = Record.Exception(() => received.Invoke(client, [buffer, bytes.Length]));
        }
        byte[] notice = Frame(0xA2, Encoding.UTF8.GetBytes("[siteid:0]점검 안내"));
        byte[] next = Frame(0x01, new byte[22]);

        Receive([0xFE, 0xFA, 0x01, .. notice[..6]]);
        Assert.Equal(notice[..6], pending);

        Receive([.. notice[6..], .. next[..3]]);
        Assert.Equal(next[..3], pending);

        Assert.Equal(notice[^1], client.CalcFCS(notice, notice.Length - 1));
        notice[5] ^= 0x01;
        Assert.NotEqual(notice[^1], client.CalcFCS(notice, notice.Length - 1));

        // A plain send while not connected fails and returns instead of waiting for ever.
        Thread send = new Thread(() => client.SendFromClient(next, next.Length)) { IsBackground = true };
        send.Start();
        Assert.True(send.Join(5000));
    }

    // Types 1 (ASN40X), 2 in a mode other than 06 (ASN40XM), 0x82 (GW) and 0x86 (GWA) decode the FE CA frames that
    // AsynchronousClient passes on; a frame starting FE FA decodes to nothing.
    [Fact]
    public void AsnAndGatewayDecoders_DecodeFramesStartingFeCa()
    {
        // PANID, GMAC, SMAC, SEQ, VER, RSSI, MODE, BAT, temperature factor (sign bit) and value, smoke factor (alarm
        // bit) and value, flame factor and value.
        byte[] asn = Frame(0x01, [0x12, 0x34, .. Be(10000001), .. Be(40100001), 0x00, 0x07, 3, 0xC8, 0x01, 0x5A, 0x80, 25, 0x20, 60, 0x00, 0]);
        SOLDERAServer2ClientASN40X asn40x = new SOLDERAServer2ClientASN40X(asn);
        SOLDERASensorDataObject asnSensor = Sensor(asn40x);
        Assert.Equal((40100001u, 10000001u, (byte)0x5A), (asn40x.SMAC, asn40x.GMAC, asn40x.BAT));
        Assert.Equal((40100001L, "ASN-400", 1), Head(asnSensor));
        Assert.True(asnSensor.CodeSmokeBitFlag);
        Assert.False(asnSensor.CodeTemperBitFlag);
        Assert.Equal((-25, 60), (asnSensor.temper, (int)asnSensor.smoke));
        asn[1] = 0xFA;
        Assert.Equal(0u, new SOLDERAServer2ClientASN40X(asn).SMAC);

        // CH, Group, GMAC, SMAC, SEQ, VER, RSSI, MODE 01, BAT, SEN_USE, five thresholds, temperature, smoke, flame (alarm).
        byte[] asnM = Frame(0x02, [1, 2, .. Be(10000001), .. Be(40100002), 0x00, 0x08, 3, 0xC8, 0x01, 0x50, 0x87, 10, 5, 30, 70, 10, 0x00, 24, 0x00, 0, 0x20, 77]);
        SOLDERAServer2ClientASN40XM asn40xm = new SOLDERAServer2ClientASN40XM(asnM);
        SOLDERASensorDataObject asnMSensor = Sensor(asn40xm);
        Assert.Equal((40100002u, (byte)0x01), (asn40xm.SMAC, asn40xm.MODE));
        Assert.Equal((40100002L, "ASN-400M", 1), Head(asnMSensor));
        Assert.True(asnMSensor.CodeFlameBitFlag);
        Assert.Equal((77, 24), ((int)asnMSensor.flame, asnMSensor.temper));
        Assert.Equal(((byte)0x87, (byte)5, (byte)30, (byte)70, (byte)10), (asnMSensor.sensor_use, asnMSensor.flame_thresh, asnMSensor.smoke_thresh, asnMSensor.temper_thresh, asnMSensor.difftemper_thresh));

        // Two unread bytes, GMAC, VER, ID, PLUG, RSV, GroupID, CH.
        SOLDERAServer2ClientGW gw = new SOLDERAServer2ClientGW(Frame(0x82, [0, 0, .. Be(10000003), 4, 9, 1, 0, 2, 11]));
        Assert.Equal((10000003u, (byte)4, (byte)9, (byte)1, (byte)11), (gw.GMAC, gw.VER, gw.ID, gw.Plug, gw.CH));

        // 32 bytes of ciphertext (the gateway key of the client's code), the 16-byte IV, filler up to len 0x50.
        byte[] iv = RandomNumberGenerator.GetBytes(16);
        byte[] gwPlain = [0, 0, .. Be(10000004), 5, 8, 1, 0, 3, 12, .. new byte[8]];
        SOLDERAServer2ClientGWA gwa = new SOLDERAServer2ClientGWA(Frame(0x86, [.. AesCbc(gwPlain, Encoding.UTF8.GetBytes("AES_KEY_16_BYTES"), iv), .. iv, .. new byte[31]]));
        Assert.Equal((10000004u, (byte)5, (byte)12), (gwa.GMAC, gwa.VER, gwa.CH));
    }

    // Type 2 in mode 06 by SMAC range and length (LSN20X, LSN40X, LSN40XL), the encrypted ASN-400 report (type 6) and
    // the answer to a control frame (0xA1) yield MAC, model, status and alarm bits.
    [Fact]
    public void FixAlignAndEncryptedSensorFrames_YieldMacModelStatusAndAlarmBits()
    {
        // CH, Group, GMAC, SMAC 20.4M range, SEQ, VER, RSSI, MODE 06, BAT, SEN_USE bit 0 (LSN-206), five thresholds,
        // temperature factor (alarm bit) and value, smoke factor and value.
        SOLDERAServer2ClientLSN20X lsn20x = new SOLDERAServer2ClientLSN20X(Frame(0x02, [1, 2, .. Be(10000001), .. Be(20400001), 0x00, 0x08, 3, 0xC8, 0x06, 0x5A, 0x01, 10, 5, 30, 70, 10, 0x20, 72, 0x00, 0]));
        SOLDERASensorDataObject lsn20 = Sensor(lsn20x);
        Assert.Equal((20400001L, "LSN-206", 1), Head(lsn20));
        Assert.True(lsn20.CodeTemperBitFlag);
        Assert.Equal(72, lsn20.temper);

        // Same header with SMAC 40.4M range, LSN_MODEL 5, nine unread bytes, flame factor (alarm bit) and value.
        SOLDERAServer2ClientLSN40X lsn40x = new SOLDERAServer2ClientLSN40X(Frame(0x02, [1, 2, .. Be(10000001), .. Be(40400001), 0x00, 0x09, 3, 0xC8, 0x06, 0x5A, 5, .. new byte[9], 0x20, 9]));
        SOLDERASensorDataObject lsn40 = Sensor(lsn40x);
        Assert.Equal((40400001L, "LSN-405L", 1), Head(lsn40));
        Assert.True(lsn40.CodeFlameBitFlag);
        Assert.Equal(9, (int)lsn40.flame);

        // Low-power form, len 0x24: LSN_MODEL 4, flame factor (no alarm), 24 V status, value 240 (24.0 V), two ADCs.
        byte[] low = Frame(0x02, [1, 2, .. Be(10000001), .. Be(40400002), 0x00, 0x0A, 3, 0xC8, 0x06, 0x5A, 4, .. new byte[9], 0x00, 3, 1, 0x00, 240, 0x01, 0x02, 0x03, 0x04]);
        Assert.Equal(0x24, low[3]);
        SOLDERASensorDataObject lsn40l = Sensor(new SOLDERAServer2ClientLSN40XL(low));
        Assert.Equal((40400002L, "LSN-404L", 0), Head(lsn40l));
        Assert.Equal(24.0, lsn40l.lsnl_24v_value);

        // Type 6: 28 plain bytes (CH, Group, GMAC, SMAC, SEQ, VER, RSSI, MODE, BAT, SEN_USE, five thresholds, temperature,
        // smoke (alarm), flame) under the key of the client's code, the IV, filler up to len 0x50.
        byte[] iv = RandomNumberGenerator.GetBytes(16);
        byte[] plain = [1, 2, .. Be(10000001), .. Be(40100003), 0x00, 0x0B, 3, 0xC8, 0x01, 0x5A, 0x87, 10, 5, 30, 70, 10, 0x00, 26, 0x20, 61, 0x00, 0];
        SOLDERAServer2ClientASN40XA asn40xa = new SOLDERAServer2ClientASN40XA(Frame(0x06, [.. AesCbc(plain, Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_"), iv), .. iv, .. new byte[31]]));
        SOLDERASensorDataObject asnA = Sensor(asn40xa);
        Assert.Equal((40100003L, "ASN-400", 1), Head(asnA));
        Assert.True(asnA.CodeSmokeBitFlag);
        Assert.Equal((61, 26), ((int)asnA.smoke, asnA.temper));
        Assert.Equal(((byte)0x87, (byte)5, (byte)30), (asnA.sensor_use, asnA.flame_thresh, asnA.smoke_thresh));

        // 0xA1: SMAC, flame keep time, sensor use, smoke, temperature, differential and flame thresholds.
        SOLDERAServer2ClientSensorACK ack = new SOLDERAServer2ClientSensorACK(Frame(0xA1, [.. Be(40100001), 5, 0x87, 30, 70, 10, 20]));
        Assert.Equal((40100001u, (byte)0x87, (byte)30, (byte)20), (ack.SMAC, ack.SEN_USE, ack.SMOKE_T, ack.FLAME_T));
    }
}
