/*
 * Tests the parts that run with no generator to talk to: descriptors parsed from Host's JSON or
 * built from a bare connection, the nested magSettings node read back into MagSettings, and a
 * MagGenerator that is constructed but never connected. The last two facts pin the order of the
 * generator's checks, range errors first and the connection check after, and the exact message
 * each refused read carries.
 */
using IDEA.CommonModels;
using IDEA.CommonModels.Connection;
using Newtonsoft.Json;
using PrinoLia.Enums;
using PrinoLia.Generator;
using PrinoLia.Models;
using Xunit;

namespace PrinoLia.Tests;

/// <summary>
/// What runs without a generator: descriptors, settings, and the checks before the connection.
/// </summary>
public class DescriptorTests
{
    [Fact]
    public void Descriptors_FromSerializedDescriptorAndFromConnection()
    {
        // Single fails the test when the JSON gives no descriptor or several; it also enumerates
        // the lazy Select in Host.Descriptors, which is where MagGeneratorDescriptor is built.
        var descriptor = Host.Descriptors(Host.Descriptor("127.0.0.9", Host.Data(2240))).Single();

        Assert.Equal("MAG 127.0.0.9", descriptor.Name);
        Assert.True(descriptor.Enabled);
        Assert.Equal("127.0.0.9", descriptor.Connection.IPAddress);
        Assert.Equal(HardwareDeviceType.MagGenerator, descriptor.DeviceType);
        // The expected value must be a long, because Newtonsoft stores whole numbers in Data as
        // long and a boxed int 2240 would not equal it.
        Assert.Equal(2240L, descriptor.Data["udpImplicitPortOverride"]);

        // As OpenDevice reads the node.
        var settings = JsonConvert.DeserializeObject<MagSettings>(descriptor.Data["magSettings"].ToString()!)!;
        // The order follows the generalSettings array in Host.MagSettings, so index 1 below is its
        // second entry, the DataRecord2 one.
        Assert.Equal(new[] { WriteableADO.DataRecord1, WriteableADO.DataRecord2 }, settings.GeneralSettings.Select(s => s.WriteableADO));
        Assert.Equal(MagCalibrationPulse.Long, settings.GeneralSettings[1].CalibrationPulse);
        Assert.Equal(MagWeldingMode.ConstantTime, settings.GeneralSettings[1].WeldingMode);
        Assert.Equal(MagStartFrequencyMode.Scan, settings.FrequencySettings.FrequencyMode);
        Assert.Equal(MagKeyLockMode.NoAmplitudeAndNoScan, settings.Behavior.KeyLockMode);
        Assert.True(settings.Behavior.DisableOverloadAtEnd);
        Assert.Equal((2, 1), (settings.DataRecordIndex, settings.FrequencySetIndex));

        var fromConnection = new MagGeneratorDescriptor(new EthernetIPConnectionDescriptor { IPAddress = "127.0.0.9" });
        Assert.Equal(HardwareDeviceType.MagGenerator, fromConnection.DeviceType);
        Assert.Equal("127.0.0.9", fromConnection.Connection.IPAddress);
    }

    /// <summary>
    /// Nothing is connected, so each throw here comes from an argument check that runs first:
    /// FrequencySet1 is refused as a data record, DataRecord16 as a frequency set, OperatingData as
    /// a data record extension.
    /// </summary>
    [Fact]
    public async Task RangeErrors_ComeBeforeTheConnectionCheck()
    {
        var generator = new MagGenerator("127.0.0.9");

        Assert.Throws<InvalidOperationException>(() => generator.ADODataSetWrite(new MagGeneralSettings { WriteableADO = WriteableADO.FrequencySet1 }));
        Assert.Throws<InvalidOperationException>(() => generator.ADOFrequencySetWrite(WriteableADO.DataRecord16, new MagFrequencySettings()));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => generator.ADOReadDataRecordExtension(ReadableADO.OperatingData));
        Assert.StartsWith("ADO must be", error.Message);

        // In range, or checked only once connected: nothing happens while disconnected.
        generator.ADODataSetWrite(new MagGeneralSettings());
        // GeneratorTests shows 17 refused on a connected generator, so this call returning quietly
        // means that range check sits behind the connection check.
        generator.ADO6SetDataAndFrequency(17, 17);
    }

    [Fact]
    public async Task Reads_AreRefusedWhileNotConnected()
    {
        var generator = new MagGenerator("127.0.0.9");
        // Lambdas, so no read starts before ThrowsAsync runs it; ThrowsAsync catches a throw from
        // the call itself as well as a faulted task.
        var reads = new List<Func<Task>>
        {
            () => generator.ADO5ReadDataAndFrequency(),
            () => generator.ADO11ReadWeldingResultsAsync(),
            () => generator.ADO53ReadErrorAsync(),
            () => generator.ADOReadMAGTypeDescription(),
            () => generator.ADOReadMAGBusInterfaceVersion(),
            () => generator.ADOReadGeneratorVersion(),
            () => generator.ADOReadBusAdapterInformation(),
            () => generator.ADOReadDataRecordExtension(ReadableADO.DataRecordExtension1),
            () => generator.ADO90ReadOperatingData(),
            () => generator.ADO91ReadAdvancedWeldResults(),
            () => generator.ADO92ReadCompleteWeldingResultsAsync(),
        };

        foreach (var read in reads)
            Assert.Equal("Device is not connected", (await Assert.ThrowsAsync<InvalidOperationException>(read)).Message);
    }
}
