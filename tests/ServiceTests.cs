using PrinoLia.Enums;
using PrinoLia.Models;
using Xunit;

namespace PrinoLia.Tests;

/// <summary>
/// The service's jobs against the generator stand-in on 127.0.0.10.
/// </summary>
public class ServiceTests
{
    private const string Address = "127.0.0.10";
    private const int UdpPort = 2230;
    private readonly GeneratorStandIn.StandInGenerator _standIn = Host.StandIn(Address);

    [Fact]
    public void OpenDevices_ConnectsAndConfiguresTheGenerator()
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));

        Assert.True(host.Generator.IsConnected);
        Assert.Equal($"MAG {Address}", host.Generator.Name);
        // Data records: byte 0 calibration pulse | net energy << 2 | analog input << 3, byte 2 the
        // welding mode, then welding value, maximum time, amplitude and power loss, low byte first.
        Assert.Equal(Host.Bytes("0100020020030000000010276400C800", 44), _standIn.Ado(19));
        Assert.Equal(Host.Bytes("0E000100E803000000008813" + "5A002C01", 44), _standIn.Ado(20));
        // Frequency set 1: mode Scan, regulation Fast (1) << 2 | ramp Slow (2), stop frequency 300.
        Assert.Equal(Host.Bytes("0606000000000000000000000000" + "2C01", 18), _standIn.Ado(36));
        Assert.Equal(new byte[] { 2, 1 }, _standIn.Ado(6));
        // Behaviour 0x8545: overload at end, data set and start by bus, measuring input, key lock 2, continuous.
        Assert.Equal(Host.Bytes("4585", 10), _standIn.Ado(15));
        // Ultrasonics off (COD1 bit 0 set), analog control 100, in the cyclic packet.
        Host.Eventually(() => _standIn.Cod.SequenceEqual(new byte[] { 1, 0, 100, 0 }));
    }

    [Fact]
    public void OpenDevices_LeavesDisabledIncompleteOrMisconfiguredGeneratorsUnconnected()
    {
        using var host = Host.Open(
            Host.Descriptor(Address, Host.Data(UdpPort), enabled: false),
            Host.Descriptor(Address, $$"""{ "magSettings": {{Host.MagSettings}} }"""),
            Host.Descriptor(Address, $$"""{ "udpImplicitPortOverride": {{UdpPort}} }"""),
            // Data record 17 is out of range: the write fails after Connect.
            Host.Descriptor(Address, Host.Data(UdpPort).Replace("\"dataRecordIndex\": 2", "\"dataRecordIndex\": 17")));

        Assert.Empty(host.Opened);
        Assert.Equal(4, host.Service.DevCount);
        for (int i = 0; i < 4; i++)
            Assert.Throws<MagNotConnectedException>(() => host.Service.TurnOffSonotrode(i, false));
    }

    [Fact]
    public void GetGenerator_ChecksIndexThenConnectionThenEnabled()
    {
        var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));
        var generator = host.Generator;

        Assert.Throws<InvalidOperationException>(() => host.Service.TurnOffSonotrode(1, false));
        generator.IsEnabled = false;
        Assert.Throws<MagDisabledException>(() => host.Service.GetWeldingResults(0));
        host.Dispose();
        Assert.Throws<MagNotConnectedException>(() => host.Service.TurnOffSonotrode(0, false));
    }

    [Fact]
    public void CloseDevices_DisconnectsTheGenerator()
    {
        var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));

        host.Service.CloseDevices();

        Assert.False(host.Generator.IsConnected);
        Assert.Throws<InvalidOperationException>(() => host.Generator.ADO53ReadError());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Sonotrodes_TurnOnAndOff(bool fastMode)
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));
        Host.Eventually(() => _standIn.Cod[2] == 100);

        host.Service.TurnOnAllSonotrodes(fastMode);
        // Fast mode writes COD1 explicitly: the generator holds it when the call returns.
        if (fastMode)
            Assert.Equal(0, _standIn.Cod[0]);
        Host.Eventually(() => _standIn.Cod[0] == 0);
        // The checks read the cyclic status, which follows within an interval.
        Host.Eventually(() => host.Generator.IsUltrasonicOn());
        Assert.True(host.Generator.IsWelding());
        Assert.False(host.Generator.CanTurnUltrasonicON());

        host.Service.TurnOffAllSonotrodes(fastMode);
        if (fastMode)
            Assert.Equal(1, _standIn.Cod[0]);
        Host.Eventually(() => _standIn.Cod[0] == 1);
        Host.Eventually(() => host.Generator.CanTurnUltrasonicON());
        Assert.False(host.Generator.IsUltrasonicOn());
    }

    [Fact]
    public async Task GetWeldingResults_DecodesAdo92()
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));

        var results = await host.Service.GetWeldingResultsAsync(0);

        var expected = new MagCompleteWeldingResult(true,
            new WeldingResults(12345, UltrasonicType.Standard, 2, 1, 350, 525, 120, MagEndOfWelding.ReachedEnergyTarget,
                MagQualityLimit.None, MagErrorType.None, 1500, 19950, 20050, 98, 100),
            new MagAdvancedWeldingResults(19950, 20050, 10, 90));
        Assert.Equal(expected, results);
    }
}
