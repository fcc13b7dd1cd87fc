// Stand-in for the EtherNet/IP client Sres.Net.EEIP, which the registry does not serve. Our own
// code, written from MagGenerator's calls: an encapsulation session on TCP 44818, unconnected CIP
// requests in SendRRData, and one cyclic (class 1, UDP) connection opened with Forward_Open.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace Sres.Net.EEIP;

/// <summary>The real-time format of a cyclic connection, as CIP numbers it.</summary>
public enum RealTimeFormat
{
    Modeless = 0,
    Header32Bit = 3,
}

/// <summary>Values as they stand in bits 10..11 of the network connection parameters.</summary>
public enum Priority
{
    Scheduled = 2,
}

/// <summary>Values as they stand in bits 13..14 of the network connection parameters.</summary>
public enum ConnectionType
{
    Point_to_Point = 2,
}

/// <summary>
/// Get and Set of attribute 3 of an assembly instance (class 4).
/// </summary>
public class AssemblyObject
{
    private readonly EEIPClient _client;

    internal AssemblyObject(EEIPClient client) => _client = client;

    public byte[] getInstance(int instanceNo) => _client.GetAttributeSingle(4, instanceNo, 3);

    public void setInstance(int instanceNo, byte[] value) => _client.SetAttributeSingle(4, instanceNo, 3, value);
}

public class EEIPClient
{
    private const int EncapsulationPort = 44818;
    private const ushort VendorID = 1;
    private const uint OriginatorSerialNumber = 0x50524E4C;

    private readonly object _sessionLock = new();
    private TcpClient? _tcp;
    private NetworkStream? _stream;
    private uint _sessionHandle;
    private string _address = "";

    private UdpClient? _udp;
    private CancellationTokenSource? _cyclic;
    private uint _oTConnectionID;
    private uint _tOConnectionID;
    private ushort _connectionSerialNumber;

    public AssemblyObject AssemblyObject { get; }

    public int O_T_InstanceID { get; set; }
    public RealTimeFormat O_T_RealTimeFormat { get; set; }
    public bool O_T_OwnerRedundant { get; set; }
    public Priority O_T_Priority { get; set; }
    public bool O_T_VariableLength { get; set; }
    public ConnectionType O_T_ConnectionType { get; set; }
    public int O_T_Length { get; set; }
    /// <summary>Requested packet interval, in microseconds.</summary>
    public uint RequestedPacketRate_O_T { get; set; }
    public int OriginatorUDPPort { get; set; } = 2222;
    /// <summary>Sent every RequestedPacketRate_O_T while the cyclic connection is open.</summary>
    public byte[] O_T_IOData { get; set; } = Array.Empty<byte>();

    public int T_O_InstanceID { get; set; }
    public RealTimeFormat T_O_RealTimeFormat { get; set; }
    public bool T_O_OwnerRedundant { get; set; }
    public Priority T_O_Priority { get; set; }
    public bool T_O_VariableLength { get; set; }
    public ConnectionType T_O_ConnectionType { get; set; }
    public int T_O_Length { get; set; }
    public uint RequestedPacketRate_T_O { get; set; }
    public int TargetUDPPort { get; set; } = 2222;
    /// <summary>The data of the last T-&gt;O packet.</summary>
    public byte[] T_O_IOData { get; private set; } = Array.Empty<byte>();

    public EEIPClient()
    {
        AssemblyObject = new AssemblyObject(this);
    }

    public static ushort ToUshort(byte[] bytes) => BinaryPrimitives.ReadUInt16LittleEndian(bytes);

    public static uint ToUint(byte[] bytes) => BinaryPrimitives.ReadUInt32LittleEndian(bytes);

    /// <summary>
    /// Opens TCP to address:44818 and registers a session (command 0x65).
    /// </summary>
    public uint RegisterSession(string address)
    {
        lock (_sessionLock)
        {
            _address = address;
            _tcp = new TcpClient { ReceiveTimeout = 5000 };
            _tcp.Connect(address, EncapsulationPort);
            _stream = _tcp.GetStream();
            _sessionHandle = 0;
            // Protocol version 1, no options.
            Exchange(0x65, new byte[] { 1, 0, 0, 0 });
            return _sessionHandle;
        }
    }

    /// <summary>
    /// UnRegisterSession (0x66) has no reply: the connection is closed after it.
    /// </summary>
    public void UnRegisterSession()
    {
        lock (_sessionLock)
        {
            _stream?.Write(Encapsulation(0x66, Array.Empty<byte>()));
            _tcp?.Close();
            _tcp = null;
            _stream = null;
            _sessionHandle = 0;
        }
    }

    public byte[] GetAttributeSingle(int classID, int instanceID, int attributeID) =>
        SendUnconnected(0x0E, Path((0x20, classID), (0x24, instanceID), (0x30, attributeID)), Array.Empty<byte>());

    public byte[] SetAttributeSingle(int classID, int instanceID, int attributeID, byte[] value) =>
        SendUnconnected(0x10, Path((0x20, classID), (0x24, instanceID), (0x30, attributeID)), value);

    /// <summary>
    /// The assembly's current data is also where the cyclic O->T data starts.
    /// </summary>
    public int Detect_O_T_Length()
    {
        O_T_IOData = AssemblyObject.getInstance(O_T_InstanceID);
        return O_T_IOData.Length;
    }

    public int Detect_T_O_Length() => AssemblyObject.getInstance(T_O_InstanceID).Length;

    /// <summary>
    /// Forward_Open to the connection manager, then the cyclic traffic: O_T_IOData goes out every
    /// O->T interval and each T->O packet's data lands in T_O_IOData.
    /// </summary>
    public void ForwardOpen()
    {
        _tOConnectionID = (uint)Random.Shared.Next();
        _connectionSerialNumber = (ushort)Random.Shared.Next();
        int oTHeader = O_T_RealTimeFormat == RealTimeFormat.Header32Bit ? 4 : 0;
        int tOHeader = T_O_RealTimeFormat == RealTimeFormat.Header32Bit ? 4 : 0;
        var connectionPath = ConnectionPath();

        var request = new byte[36 + connectionPath.Length];
        request[0] = 0x0A; // priority and time tick
        request[1] = 0x0E; // time-out ticks
        BinaryPrimitives.WriteUInt32LittleEndian(request.AsSpan(6), _tOConnectionID);
        WriteConnectionTriad(request.AsSpan(10));
        request[18] = 1; // connection time-out multiplier: x8
        BinaryPrimitives.WriteUInt32LittleEndian(request.AsSpan(22), RequestedPacketRate_O_T);
        // Each connection size counts the 16-bit sequence count and any run/idle header.
        BinaryPrimitives.WriteUInt16LittleEndian(request.AsSpan(26), ConnectionParameters(O_T_OwnerRedundant, O_T_ConnectionType, O_T_Priority, O_T_VariableLength, O_T_Length + 2 + oTHeader));
        BinaryPrimitives.WriteUInt32LittleEndian(request.AsSpan(28), RequestedPacketRate_T_O);
        BinaryPrimitives.WriteUInt16LittleEndian(request.AsSpan(32), ConnectionParameters(T_O_OwnerRedundant, T_O_ConnectionType, T_O_Priority, T_O_VariableLength, T_O_Length + 2 + tOHeader));
        request[34] = 0x01; // class 1, cyclic
        request[35] = (byte)(connectionPath.Length / 2);
        connectionPath.CopyTo(request, 36);

        // A sockaddr info item (O->T) tells the target the UDP port that the O->T packets go to.
        var target = new IPEndPoint(System.Net.IPAddress.Parse(_address), TargetUDPPort);
        var sockaddr = new byte[20];
        BinaryPrimitives.WriteUInt16LittleEndian(sockaddr, 0x8000);
        BinaryPrimitives.WriteUInt16LittleEndian(sockaddr.AsSpan(2), 16);
        BinaryPrimitives.WriteUInt16BigEndian(sockaddr.AsSpan(4), 2); // AF_INET
        BinaryPrimitives.WriteUInt16BigEndian(sockaddr.AsSpan(6), (ushort)TargetUDPPort);
        target.Address.GetAddressBytes().CopyTo(sockaddr, 8);

        var reply = SendUnconnected(0x54, Path((0x20, 6), (0x24, 1)), request, sockaddr);
        _oTConnectionID = BinaryPrimitives.ReadUInt32LittleEndian(reply);

        if (O_T_IOData.Length != O_T_Length)
            O_T_IOData = new byte[O_T_Length];
        T_O_IOData = new byte[T_O_Length];
        _udp = new UdpClient();
        _udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _udp.Client.Bind(new IPEndPoint(System.Net.IPAddress.Any, OriginatorUDPPort));
        _cyclic = new CancellationTokenSource();
        var udp = _udp;
        var token = _cyclic.Token;
        new Thread(() => SendCyclic(udp, target, oTHeader, token)) { IsBackground = true }.Start();
        new Thread(() => ReceiveCyclic(udp, tOHeader)) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Forward_Close for the connection that ForwardOpen opened; the UDP traffic stops either way.
    /// </summary>
    public void ForwardClose()
    {
        try
        {
            var connectionPath = ConnectionPath();
            var request = new byte[12 + connectionPath.Length];
            request[0] = 0x0A;
            request[1] = 0x0E;
            WriteConnectionTriad(request.AsSpan(2));
            request[10] = (byte)(connectionPath.Length / 2);
            connectionPath.CopyTo(request, 12);
            SendUnconnected(0x4E, Path((0x20, 6), (0x24, 1)), request);
        }
        finally
        {
            _cyclic?.Cancel();
            _udp?.Close();
            _udp = null;
        }
    }

    private void WriteConnectionTriad(Span<byte> at)
    {
        BinaryPrimitives.WriteUInt16LittleEndian(at, _connectionSerialNumber);
        BinaryPrimitives.WriteUInt16LittleEndian(at[2..], VendorID);
        BinaryPrimitives.WriteUInt32LittleEndian(at[4..], OriginatorSerialNumber);
    }

    private byte[] ConnectionPath() => Path((0x20, 4), (0x2C, O_T_InstanceID), (0x2C, T_O_InstanceID));

    private static ushort ConnectionParameters(bool ownerRedundant, ConnectionType type, Priority priority, bool variableLength, int size) =>
        (ushort)((ownerRedundant ? 0x8000 : 0) | (int)type << 13 | (int)priority << 10 | (variableLength ? 0x200 : 0) | (size & 0x1FF));

    private void SendCyclic(UdpClient udp, IPEndPoint target, int header, CancellationToken token)
    {
        uint sequence = 0;
        // The CIP sequence count only moves with new data, so the target can tell a repeat of the
        // same data from a new one.
        ushort dataSequence = 0;
        var sent = Array.Empty<byte>();
        try
        {
            do
            {
                var data = (byte[])O_T_IOData.Clone();
                if (!data.AsSpan().SequenceEqual(sent))
                {
                    dataSequence++;
                    sent = data;
                }
                var packet = new byte[20 + header + data.Length];
                sequence++;
                BinaryPrimitives.WriteUInt16LittleEndian(packet, 2); // item count
                BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(2), 0x8002); // sequenced address
                BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(4), 8);
                BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(6), _oTConnectionID);
                BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(10), sequence);
                BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(14), 0xB1); // connected data
                BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(16), (ushort)(2 + header + data.Length));
                BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(18), dataSequence);
                if (header == 4)
                    packet[20] = 1; // run
                data.CopyTo(packet, 20 + header);
                udp.Send(packet, target);
            }
            while (!token.WaitHandle.WaitOne(TimeSpan.FromMicroseconds(RequestedPacketRate_O_T)));
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    private void ReceiveCyclic(UdpClient udp, int header)
    {
        var remote = new IPEndPoint(System.Net.IPAddress.Any, 0);
        try
        {
            while (true)
            {
                var packet = udp.Receive(ref remote);
                if (packet.Length < 20 + header || BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(6)) != _tOConnectionID)
                    continue;
                int start = 20 + header;
                int length = Math.Min(BinaryPrimitives.ReadUInt16LittleEndian(packet.AsSpan(16)) - 2 - header, packet.Length - start);
                var data = new byte[T_O_Length];
                Array.Copy(packet, start, data, 0, Math.Min(length, data.Length));
                T_O_IOData = data;
            }
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    /// <summary>
    /// Logical segments: 8-bit where the value fits, else 16-bit with a pad byte.
    /// </summary>
    private static byte[] Path(params (byte Type, int Value)[] segments)
    {
        var path = new List<byte>();
        foreach (var (type, value) in segments)
        {
            if (value < 256)
                path.AddRange(new[] { type, (byte)value });
            else
                path.AddRange(new byte[] { (byte)(type | 1), 0, (byte)value, (byte)(value >> 8) });
        }
        return path.ToArray();
    }

    /// <summary>
    /// An unconnected CIP request in SendRRData (0x6F). Returns the reply's data; a general status
    /// other than 0 throws.
    /// </summary>
    private byte[] SendUnconnected(byte service, byte[] path, byte[] data, byte[]? extraItem = null)
    {
        var cip = new byte[2 + path.Length + data.Length];
        cip[0] = service;
        cip[1] = (byte)(path.Length / 2);
        path.CopyTo(cip, 2);
        data.CopyTo(cip, 2 + path.Length);

        extraItem ??= Array.Empty<byte>();
        var rrData = new byte[16 + cip.Length + extraItem.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(rrData.AsSpan(4), 10); // timeout
        BinaryPrimitives.WriteUInt16LittleEndian(rrData.AsSpan(6), (ushort)(extraItem.Length == 0 ? 2 : 3));
        BinaryPrimitives.WriteUInt16LittleEndian(rrData.AsSpan(12), 0xB2); // after the null address item
        BinaryPrimitives.WriteUInt16LittleEndian(rrData.AsSpan(14), (ushort)cip.Length);
        cip.CopyTo(rrData, 16);
        extraItem.CopyTo(rrData, 16 + cip.Length);

        var reply = Exchange(0x6F, rrData);
        // Items from byte 8 on: find the unconnected data item.
        int offset = 8;
        for (int i = BinaryPrimitives.ReadUInt16LittleEndian(reply.AsSpan(6)); i > 0; i--)
        {
            int type = BinaryPrimitives.ReadUInt16LittleEndian(reply.AsSpan(offset));
            int length = BinaryPrimitives.ReadUInt16LittleEndian(reply.AsSpan(offset + 2));
            if (type == 0xB2)
            {
                var response = reply.AsSpan(offset + 4, length);
                if (response[2] != 0)
                    throw new InvalidOperationException($"CIP service 0x{service:X2} failed with general status 0x{response[2]:X2}");
                return response[(4 + 2 * response[3])..].ToArray();
            }
            offset += 4 + length;
        }
        throw new InvalidDataException("No unconnected data item in the reply");
    }

    private byte[] Encapsulation(ushort command, byte[] data)
    {
        var packet = new byte[24 + data.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(packet, command);
        BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(2), (ushort)data.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(4), _sessionHandle);
        data.CopyTo(packet, 24);
        return packet;
    }

    /// <summary>
    /// One request and its reply on the session; a registered session takes the reply's handle.
    /// </summary>
    private byte[] Exchange(ushort command, byte[] data)
    {
        lock (_sessionLock)
        {
            var stream = _stream ?? throw new IOException("No session is registered");
            stream.Write(Encapsulation(command, data));
            var header = new byte[24];
            stream.ReadExactly(header);
            var reply = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2))];
            stream.ReadExactly(reply);
            uint status = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8));
            if (status != 0)
                throw new IOException($"Encapsulation command 0x{command:X2} failed with status 0x{status:X}");
            if (command == 0x65)
                _sessionHandle = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
            return reply;
        }
    }
}
