using System.ComponentModel;
using PrinoLia.Enums;
using PrinoLia.Generator;
using PrinoLia.Models;
using Xunit;

namespace PrinoLia.Tests;

/// <summary>
/// One generator's jobs against the generator stand-in on 127.0.0.11. Expected values come from
/// stubs/GeneratorStandIn/generator.json.
/// </summary>
public class GeneratorTests
{
    private const string Address = "127.0.0.11";
    private const int UdpPort = 2231;
    private readonly GeneratorStandIn.StandInGenerator _standIn = Host.StandIn(Address);

    [Theory]
    [InlineData(EthernetIPConnectionMode.Implicit)]
    [InlineData(EthernetIPConnectionMode.Explicit)]
    public async Task ConnectAndDisconnect(EthernetIPConnectionMode mode)
    {
        // Built without a descriptor, so no settings are written; the same instance is connected
        // twice below.
        var generator = new MagGenerator(Address, UdpPort, mode);

        generator.Connect();
        Assert.True(generator.IsConnected);
        // Only Implicit mode opens the cyclic connection, whose T->O data carries the status; the
        // checks read it when asked for implicit messages, else assembly 100.
        Host.Eventually(() => generator.CanTurnUltrasonicON(useImplicitMessage: mode == EthernetIPConnectionMode.Implicit));
        generator.Disconnect();
        Assert.False(generator.IsConnected);

        // The async pair reconnects the instance that Disconnect just closed.
        await generator.ConnectAsync();
        Assert.True(generator.IsConnected);
        Assert.Equal((2, 1), await generator.ADO5ReadDataAndFrequency());
        await generator.DisconnectAsync();
        Assert.False(generator.IsConnected);
    }

    /// <summary>
    /// One Status object is held across both decodes, and the PropertyChanged handler is attached
    /// before the first UpdateStatus so the names it raises are captured.
    /// </summary>
    [Fact]
    public void UpdateStatus_DecodesAssembly100_ExplicitlyAndFromTheCyclicData()
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));
        var status = host.Generator.Status;
        var changed = new List<string?>();
        status.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        try
        {
            // Controller communication, UDP, fault and enable set; off and faulted, so not ready.
            _standIn.StatusWord = 0x03A0;

            // The explicit read takes assembly 100 at once, so the asserts after it need no
            // polling; power, time, energy and frequency come from generator.json, not from
            // StatusWord.
            host.Generator.UpdateStatus(useExplicitMessage: true);

            Assert.Equal(MagControllerCommunication.Unavailable, status.MagControllerCommunication);
            Assert.Equal((true, true, false, true), (status.UDP, status.FaultPending, status.Reject, status.Enable));
            Assert.Equal((false, false), (status.ReadyNextUSON, status.UsonicsOn));
            Assert.Equal((1500, 350, 525, 20000), (status.PowerDelivered, status.WeldingTime, status.Energy, status.Frequency));
            Assert.Contains(nameof(status.FaultPending), changed);
            Assert.True(host.Generator.IsFaulted(useImplicitMessage: false));
            Assert.False(host.Generator.CanRetrieveWeldingResults(useImplicitMessage: false));
            Assert.False(host.Generator.CanTurnUltrasonicON(useImplicitMessage: false));

            // The default UpdateStatus call is polled because the new word does not show through
            // it at once.
            _standIn.StatusWord = 0x0020;
            Host.Eventually(() =>
            {
                host.Generator.UpdateStatus();
                return status.MagControllerCommunication == MagControllerCommunication.Available && !status.UDP && !status.FaultPending && status.ReadyNextUSON;
            });
        }
        finally
        {
            _standIn.StatusWord = 0x0020;
        }
    }

    [Fact]
    public void ADO11ReadWeldingResults_DecodesAdo16To22_AndIsRefusedWhileUDPIsSet()
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));

        // Host.Open has already written the configured settings; the expected record comes from
        // generator.json.
        var results = host.Generator.ADO11ReadWeldingResults();

        Assert.Equal(new WeldingResults(12345, UltrasonicType.Standard, 2, 1, 350, 525, 120, MagEndOfWelding.ReachedEnergyTarget,
            MagQualityLimit.None, MagErrorType.None, 1500, 19950, 20050, 98, 100), results);
        try
        {
            // With this word, the state the test name calls UDP set, CanRetrieveWeldingResults
            // turns false once the status follows, and the read itself then throws instead of
            // returning results.
            _standIn.StatusWord = 0x0120;
            Host.Eventually(() => !host.Generator.CanRetrieveWeldingResults());
            Assert.Throws<InvalidOperationException>(() => host.Generator.ADO11ReadWeldingResults());
        }
        finally
        {
            _standIn.StatusWord = 0x0020;
        }
    }

    [Fact]
    public void ADO53ReadError_AndAcknowledgeTheFault()
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));

        Assert.Equal(new MagError(MagErrorType.None, MagErrorType.None, MagErrorType.MaxUltrasonicTimeExceeded, MagErrorType.SupplyVoltageLow),
            host.Generator.ADO53ReadError());

        // The wait for IsFaulted comes before the acknowledgement, so the COD1 write acts on a
        // fault the generator already reports.
        _standIn.StatusWord = 0x00A0;
        Host.Eventually(() => host.Generator.IsFaulted());
        // Written explicitly rather than in the cyclic packet; the next check still waits until
        // the status shows the fault cleared.
        host.Generator.WriteCOD1(ackFault: true, CODUltrasonicType.Standard, UltrasonicOnOff.Off, useImplicitWrite: false);
        Host.Eventually(() => !host.Generator.IsFaulted());
        Assert.Equal(0x0030, _standIn.StatusWord);
    }

    [Fact]
    public async Task IdentityReads_DecodeAdo60To72()
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));
        var generator = host.Generator;

        // Assert.Equal relies on these types comparing by value; only the generator version is
        // checked member by member.
        Assert.Equal(new MagTypeDescription(2, 1, 3, 15, 30, 20, 19, 21), await generator.ADOReadMAGTypeDescription());
        Assert.Equal(new MagBusInterfaceVersion(123456, 3, 1, 20261101, 0x0203), await generator.ADOReadMAGBusInterfaceVersion());
        var version = await generator.ADOReadGeneratorVersion();
        Assert.Equal(0x665544332211ul, version.HardwareID);
        Assert.Equal(new MagVersionX(4, 1, 105), version.SoftwareVersionP);
        Assert.Equal(new MagVersionX(4, 2, 210), version.SoftwareVersionR);
        Assert.Equal(new MagVersionX(4, 3, 315), version.SoftwareVersionB);
        Assert.Equal((7, "SN4711"), (version.ObjectVersion, version.SerialNumber));
        Assert.Equal(new MagBusAdapterInformation(0x0102, "BA0815"), await generator.ADOReadBusAdapterInformation());
    }

    [Fact]
    public async Task OperatingDataAndAdvancedWeldResults_DecodeAdo90And91()
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));

        Assert.Equal(new MagOperatingData(36000, 1200, 3, 48, 41, 2), await host.Generator.ADO90ReadOperatingData());
        Assert.Equal(new MagAdvancedWeldingResults(19950, 20050, 10, 90), await host.Generator.ADO91ReadAdvancedWeldResults());
    }

    [Fact]
    public async Task CurrentDataRecordAndExtension_DecodeAdo5And73()
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));

        Assert.Equal((2, 1), await host.Generator.ADO5ReadDataAndFrequency());
        Assert.Equal(new MagDataRecordExtension(MagAmplitudeProfileMode.TimeChangeover, 50),
            await host.Generator.ADOReadDataRecordExtension(ReadableADO.DataRecordExtension1));
        // The generator does not hold ADO 74: the failed read comes back empty.
        await Assert.ThrowsAsync<IndexOutOfRangeException>(() => host.Generator.ADOReadDataRecordExtension(ReadableADO.DataRecordExtension2));
    }

    [Fact]
    public async Task DirectWrites_ReachTheGenerator_WithTheirRangeErrors()
    {
        using var host = Host.Open(Host.Descriptor(Address, Host.Data(UdpPort)));
        var generator = host.Generator;

        // Data record 16 lands at ADO 34 and frequency set 16 at ADO 51; with data record 1 at ADO
        // 19 and frequency set 1 at ADO 36 in ServiceTests, each set sits at its number plus 18
        // and plus 35.
        await generator.ADODataSetWriteAsync(new MagGeneralSettings(WriteableADO.DataRecord16, MagCalibrationPulse.External, false,
            MagSettingsAnalogInputMode.Amplitude, MagWeldingMode.SetPower, 1234, 80, 2000, 150));
        await generator.ADOFrequencySetWriteAsync(WriteableADO.FrequencySet16, new MagFrequencySettings(MagStartFrequencyMode.Calibration, MagRamp.UltraFast, MagRamp.Medium, 400));
        await generator.ADO6SetDataAndFrequencyAsync(16, 3);
        await generator.ADO15SetBehaviorAsync(new MagBehavior(false, MagKeyLockMode.NoAmplitudeNoTestNoFault, MagAnalogInputMode.MeasuringInputInverted,
            true, false, true, false, true, false, false));

        // Host.Bytes pads to the ADO's full length: these sixteen bytes are followed by
        // twenty-eight zeros to make 44.
        Assert.Equal(Host.Bytes("00000300D204" + "00000000" + "D007" + "50009600", 44), _standIn.Ado(34));
        Assert.Equal(Host.Bytes("0503000000000000000000000000" + "9001", 18), _standIn.Ado(51));
        Assert.Equal(new byte[] { 16, 3 }, _standIn.Ado(6));
        // Analog control and type by bus, CSV export, analog input 3 << 5, key lock 3 << 1: 0x0AE6.
        Assert.Equal(Host.Bytes("E60A", 10), _standIn.Ado(15));
        // Both indices stop at 16: the same generator took 16 above and refuses 17 now that it is
        // connected, while a disconnected one lets 17 pass in DescriptorTests.
        Assert.Throws<InvalidOperationException>(() => generator.ADO6SetDataAndFrequency(17, 1));
        Assert.Throws<InvalidOperationException>(() => generator.ADO6SetDataAndFrequency(1, 17));
    }
}
