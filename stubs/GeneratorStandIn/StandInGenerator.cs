// Stand-in for a generator, a device that is not rebuilt: a plain EtherNet/IP target that answers
// what the driver asks. It holds the ADOs (class 162, attribute 5) of a data file, assembly 150
// (COD1-2) and assembly 100 (the status), and runs one cyclic UDP connection at a time.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace GeneratorStandIn;

/// <summary>
/// The data file: the status word, the four live values of assembly 100, and each ADO's bytes in hex.
/// </summary>
public class GeneratorData
{
    public int Status { get; set; }
    public int Power { get; set; }
    public int Time { get; set; }
    public int Energy { get; set; }
    public int Frequency { get; set; }
    public Dictionary<int, string> Ados { get; set; } = new();
}

public sealed class StandInGenerator : IDisposable
{
    private const byte GeneralStatusPathUnknown = 0x05;
    private const byte GeneralStatusServiceNotSupported = 0x08;
    private const byte GeneralStatusObjectDoesNotExist = 0x16;

    private readonly IPAddress _address;
    private readonly TcpListener _listener;
    private readonly GeneratorData _data;
    private readonly Dictionary<int, byte[]> _ados;
    private readonly object _lock = new();
    private readonly byte[] _cod = { 1, 0, 0, 0 }; // ultrasound off
    private int _statusBase;
    private int _lastStatus;
    private uint _nextSession;
    private UdpClient? _udp;
    private CancellationTokenSource? _cyclic;

    public StandInGenerator(IPAddress address, string dataFile)
    {
        _address = address;
        _listener = new TcpListener(address, 44818);
        _data = JsonSerializer.Deserialize<GeneratorData>(File.ReadAllText(dataFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
        _ados = _data.Ados.ToDictionary(a => a.Key, a => Convert.FromHexString(a.Value));
        _statusBase = _data.Status;
        _lastStatus = StatusWord;
    }

    /// <summary>
    /// Bit 3 (ultrasound on) follows COD1 bit 0 (clear = on), bit 4 (ready for the next start) is
    /// set while ultrasound is off and no fault (bit 7) is pending, bits 0..2 are the ultrasonic
    /// type of COD1. Setting it sets the other bits, e.g. a fault or UDP.
    /// </summary>
    public int StatusWord
    {
        get
        {
            lock (_lock)
            {
                bool on = (_cod[0] & 1) == 0;
                int word = _statusBase & ~0x1F | (_cod[0] >> 1) & 0x07;
                if (on)
                    word |= 0x08;
                else if ((_statusBase & 0x80) == 0)
                    word |= 0x10;
                return word;
            }
        }
        set
        {
            lock (_lock)
            {
                _statusBase = value;
                PrintStatusChange();
            }
        }
    }

    /// <summary>COD1-2 as the generator holds them (assembly 150).</summary>
    public byte[] Cod
    {
        get { lock (_lock) return (byte[])_cod.Clone(); }
    }

    public byte[] Ado(int number)
    {
        lock (_lock) return (byte[])_ados[number].Clone();
    }

    public void Start()
    {
        _listener.Start();
        _ = AcceptAsync();
    }

    public void Dispose()
    {
        StopCyclic();
        _listener.Stop();
    }

    private async Task AcceptAsync()
    {
        try
        {
            while (true)
                _ = ServeAsync(await _listener.AcceptTcpClientAsync());
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    /// <summary>
    /// One encapsulation session: RegisterSession, SendRRData until UnRegisterSession or the end of
    /// the connection.
    /// </summary>
    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        var header = new byte[24];
        try
        {
            while (true)
            {
                await stream.ReadExactlyAsync(header);
                var data = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2))];
                await stream.ReadExactlyAsync(data);
                ushort command = BinaryPrimitives.ReadUInt16LittleEndian(header);
                byte[] reply;
                if (command == 0x65)
                {
                    // The stub hands out a new session handle and echoes the request data. It
                    // never checks the handle of later requests, whereas an EtherNet/IP target
                    // rejects an unregistered handle.
                    BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(4), Interlocked.Increment(ref _nextSession));
                    reply = data;
                }
                else if (command == 0x66)
                    return;
                else if (command == 0x6F)
                    reply = SendRRData(data);
                else
                {
                    BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(8), 1); // invalid command
                    reply = Array.Empty<byte>();
                }
                BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(2), (ushort)reply.Length);
                await stream.WriteAsync(header.Concat(reply).ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
    }

    private byte[] SendRRData(byte[] request)
    {
        byte[] cip = Array.Empty<byte>();
        int udpPort = 2222;
        int offset = 8;
        for (int i = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(6)); i > 0; i--)
        {
            int type = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(offset));
            int length = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(offset + 2));
            if (type == 0xB2)
                cip = request[(offset + 4)..(offset + 4 + length)];
            else if (type == 0x8000) // O->T sockaddr info: the UDP port the originator sends to
                udpPort = BinaryPrimitives.ReadUInt16BigEndian(request.AsSpan(offset + 6));
            offset += 4 + length;
        }

        byte service = cip[0];
        int pathEnd = 2 + 2 * cip[1];
        // Segment types other than class, instance and attribute are skipped here, so the stub
        // never rejects a malformed path.
        var (classID, instance, attribute) = ParsePath(cip[2..pathEnd]);
        var data = cip[pathEnd..];
        var (status, replyData) = Execute(service, classID, instance, attribute, data, udpPort);

        var reply = new byte[16 + 4 + replyData.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(6), 2);
        BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(12), 0xB2);
        BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(14), (ushort)(4 + replyData.Length));
        reply[16] = (byte)(service | 0x80);
        reply[18] = status;
        replyData.CopyTo(reply, 20);
        return reply;
    }

    /// <summary>
    /// Class, instance and attribute of a path of logical segments; a connection point counts as
    /// an instance.
    /// </summary>
    private static (int Class, int Instance, int Attribute) ParsePath(byte[] path)
    {
        int classID = 0, instance = 0, attribute = 0;
        for (int i = 0; i < path.Length;)
        {
            bool wide = (path[i] & 1) == 1;
            int value = wide ? BinaryPrimitives.ReadUInt16LittleEndian(path.AsSpan(i + 2)) : path[i + 1];
            switch (path[i] & 0xFC)
            {
                case 0x20: classID = value; break;
                case 0x24: instance = value; break;
                case 0x30: attribute = value; break;
            }
            i += wide ? 4 : 2;
        }
        return (classID, instance, attribute);
    }

    private (byte Status, byte[] Data) Execute(byte service, int classID, int instance, int attribute, byte[] data, int udpPort)
    {
        lock (_lock)
        {
            switch (service, classID, attribute)
            {
                case (0x0E, 162, 5):
                    return _ados.TryGetValue(instance, out var ado) ? ((byte)0, ado) : (GeneralStatusObjectDoesNotExist, Array.Empty<byte>());
                case (0x10, 162, 5):
                    _ados[instance] = data;
                    Console.WriteLine($"ADO {instance} <- {Convert.ToHexString(data)}");
                    return (0, Array.Empty<byte>());
                case (0x0E, 4, 3) when instance == 150:
                    return (0, (byte[])_cod.Clone());
                case (0x0E, 4, 3) when instance == 100:
                    return (0, Assembly100());
                case (0x10, 4, 3) when instance == 150:
                    ApplyCod(data);
                    return (0, Array.Empty<byte>());
                // Forward_Open is accepted whatever the connection path, sizes and intervals are.
                // An EtherNet/IP target checks these and refuses a mismatch.
                case (0x54, 6, _):
                    return (0, ForwardOpen(data, udpPort));
                case (0x4E, 6, _):
                    StopCyclic();
                    // Any open connection is closed, without matching the connection triad as an
                    // EtherNet/IP target does.
                    return (0, data[2..10].Concat(new byte[2]).ToArray());
                case (0x0E or 0x10, _, _):
                    return (GeneralStatusPathUnknown, Array.Empty<byte>());
                default:
                    return (GeneralStatusServiceNotSupported, Array.Empty<byte>());
            }
        }
    }

    private byte[] Assembly100()
    {
        var data = new byte[10];
        BinaryPrimitives.WriteUInt16LittleEndian(data, (ushort)StatusWord);
        BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(2), (ushort)_data.Power);
        BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(4), (ushort)_data.Time);
        BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(6), (ushort)_data.Energy);
        BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(8), (ushort)_data.Frequency);
        return data;
    }

    /// <summary>
    /// COD1-2 from a Set or a cyclic packet. COD1 bit 7 acknowledges the fault.
    /// </summary>
    private void ApplyCod(byte[] cod)
    {
        lock (_lock)
        {
            if (cod.AsSpan(0, 4).SequenceEqual(_cod))
                return;
            Array.Copy(cod, _cod, 4);
            Console.WriteLine($"COD1 {cod[0]:X2}");
            if ((cod[0] & 0x80) != 0)
                _statusBase &= ~0x80;
            PrintStatusChange();
        }
    }

    private void PrintStatusChange()
    {
        int word = StatusWord;
        if (word != _lastStatus)
            Console.WriteLine($"status {word:X4}");
        _lastStatus = word;
    }

    /// <summary>
    /// Starts the cyclic connection: O-&gt;T packets set assembly 150, and assembly 100 goes out
    /// every T-&gt;O interval to where they come from. Replies with the connection IDs and intervals.
    /// </summary>
    private byte[] ForwardOpen(byte[] request, int udpPort)
    {
        StopCyclic();
        uint tOConnectionID = BinaryPrimitives.ReadUInt32LittleEndian(request.AsSpan(6));
        uint oTInterval = BinaryPrimitives.ReadUInt32LittleEndian(request.AsSpan(22));
        uint tOInterval = BinaryPrimitives.ReadUInt32LittleEndian(request.AsSpan(28));
        var udp = new UdpClient();
        udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        // The stub listens on the port named in the O->T sockaddr item, 2222 when the item is
        // absent, and opening a new connection drops the old one, so only one originator is served
        // at a time.
        udp.Client.Bind(new IPEndPoint(_address, udpPort));
        _udp = udp;
        _cyclic = new CancellationTokenSource();
        var token = _cyclic.Token;
        IPEndPoint? originator = null;

        new Thread(() =>
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            int lastSequence = -1;
            try
            {
                while (true)
                {
                    var packet = udp.Receive(ref remote);
                    if (packet.Length < 24)
                        continue;
                    originator = remote;
                    // Only a new CIP sequence count carries new data; COD1-2 are the last 4 bytes,
                    // behind the sequence count and any run/idle header.
                    int sequence = BinaryPrimitives.ReadUInt16LittleEndian(packet.AsSpan(18));
                    int end = 18 + BinaryPrimitives.ReadUInt16LittleEndian(packet.AsSpan(16));
                    // O->T packets are taken without checking their connection ID, and a packet
                    // whose stated length runs past its end is dropped.
                    if (sequence != lastSequence && end <= packet.Length)
                        ApplyCod(packet[(end - 4)..end]);
                    lastSequence = sequence;
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }) { IsBackground = true }.Start();

        new Thread(() =>
        {
            uint sequence = 0;
            try
            {
                // The connection never times out here. An EtherNet/IP target closes it when O->T
                // packets stop for longer than the time-out multiplier allows. Here it runs until
                // Forward_Close, a new Forward_Open or Dispose.
                while (!token.WaitHandle.WaitOne(TimeSpan.FromMicroseconds(tOInterval)))
                {
                    // T->O packets go to the sender of the last O->T packet, so none are sent
                    // before the first one arrives. An EtherNet/IP target sends to the
                    // originator's address from the start.
                    if (originator is null)
                        continue;
                    byte[] data;
                    lock (_lock)
                        data = Assembly100();
                    var packet = new byte[20 + data.Length];
                    sequence++;
                    BinaryPrimitives.WriteUInt16LittleEndian(packet, 2);
                    BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(2), 0x8002);
                    BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(4), 8);
                    BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(6), tOConnectionID);
                    BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(10), sequence);
                    BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(14), 0xB1);
                    BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(16), (ushort)(2 + data.Length));
                    BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(18), (ushort)sequence);
                    data.CopyTo(packet, 20);
                    udp.Send(packet, originator);
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }) { IsBackground = true }.Start();

        var reply = new byte[26];
        BinaryPrimitives.WriteUInt32LittleEndian(reply, (uint)Random.Shared.Next());
        BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(4), tOConnectionID);
        Array.Copy(request, 10, reply, 8, 8); // connection serial, vendor, originator serial
        BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(16), oTInterval);
        BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(20), tOInterval);
        return reply;
    }

    private void StopCyclic()
    {
        _cyclic?.Cancel();
        _udp?.Close();
        _udp = null;
    }
}
