using System.Diagnostics;
using System.Net;
using GeneratorStandIn;
using IDEA.CommonModels;
using IDEA.Hardware.Services;
using Newtonsoft.Json;
using PrinoLia.Generator;
using PrinoLia.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinoLia.Tests;

/// <summary>
/// Plays the host: descriptors from a hardware configuration, the service's open and close calls,
/// the generator from DeviceOpenedEventArgs. Each test class has its own generator stand-in.
/// </summary>
internal sealed class Host : IDisposable
{
    /// <summary>
    /// ServiceTests edits this text with Replace on the exact "dataRecordIndex": 2 form, so its
    /// spacing must stay as it is; enum values are written as names.
    /// </summary>
    public const string MagSettings = """
        {
          "generalSettings": [
            { "writeableADO": "DataRecord1", "calibrationPulse": "Short", "netEnergyCalculation": false, "analogInputMode": "Amplitude",
              "weldingMode": "ConstantEnergy", "weldingValue": 800, "amplitude": 100, "maximumUSTime": 10000, "maxPowerLoss": 200 },
            { "writeableADO": "DataRecord2", "calibrationPulse": "Long", "netEnergyCalculation": true, "analogInputMode": "SetWeldingTime",
              "weldingMode": "ConstantTime", "weldingValue": 1000, "amplitude": 90, "maximumUSTime": 5000, "maxPowerLoss": 300 }
          ],
          "frequencySettings": { "frequencyMode": "Scan", "amplitudeIncreaseRamp": "Slow", "frequencyRegulation": "Fast", "stopFrequencySet": 300 },
          "behavior": { "isContinous": true, "keyLockMode": "NoAmplitudeAndNoScan", "analogInputMode": "MeasuringInput", "csvExport": false,
            "ustOnByBus": true, "usTypeByBus": false, "dataSetByBus": true, "analogControlByBus": false,
            "disableFrequencyError": false, "disableOverloadAtEnd": true },
          "dataRecordIndex": 2,
          "frequencySetIndex": 1
        }
        """;

    private static readonly Dictionary<string, StandInGenerator> StandIns = new();

    public MagGeneratorService Service { get; } = new();
    public List<MagGenerator> Opened { get; } = new();
    /// <summary>
    /// Fails the test when the descriptor's generator never connected, or when more than one did.
    /// </summary>
    public MagGenerator Generator => Opened.Single();

    public static StandInGenerator StandIn(string address)
    {
        if (!StandIns.TryGetValue(address, out var standIn))
        {
            // IPAddress.Parse throws FormatException for text that is not an IP address.
            standIn = new StandInGenerator(IPAddress.Parse(address), "generator.json");
            standIn.Start();
            StandIns[address] = standIn;
        }
        return standIn;
    }

    /// <summary>
    /// A $$ raw string, so single braces stay literal and {{...}} interpolates; data goes in as raw
    /// JSON and must be an object, and the name becomes "MAG " plus the address.
    /// </summary>
    public static string Descriptor(string address, string data, bool enabled = true) =>
        $$"""{ "name": "MAG {{address}}", "deviceType": "MagGenerator", "enabled": {{(enabled ? "true" : "false")}}, "connection": { "ipAddress": "{{address}}" }, "data": {{data}} }""";

    public static string Data(int udpPort) => $$"""{ "udpImplicitPortOverride": {{udpPort}}, "magSettings": {{MagSettings}} }""";

    /// <summary>
    /// The list is deserialized at once, but each MagGeneratorDescriptor is built only when the
    /// result is enumerated, inside OpenDevices or Single.
    /// </summary>
    public static IEnumerable<MagGeneratorDescriptor> Descriptors(params string[] descriptors) =>
        JsonConvert.DeserializeObject<List<HardwareSerializableDescriptor>>($"[{string.Join(",", descriptors)}]")!
            .Select(descriptor => new MagGeneratorDescriptor(descriptor));

    public static Host Open(params string[] descriptors)
    {
        var host = new Host();
        // Subscribed before OpenDevices, since connections are reported while it runs; a generator
        // that fails to connect still joins DevCollection but never reaches Opened.
        host.Service.OnDeviceConnected += (_, e) => host.Opened.Add((MagGenerator)((DeviceOpenedEventArgs)e).Device);
        host.Service.OpenDevices(Descriptors(descriptors));
        return host;
    }

    public void Dispose() => Service.CloseDevices();

    /// <summary>
    /// For what goes in the cyclic packets, which reach the generator within a few intervals.
    /// </summary>
    public static void Eventually(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        // The condition is tried before the time check, so a true first answer costs no wait;
        // otherwise it is retried every 10 ms until 3 s have passed, and an exception from it ends
        // the test at once.
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(3), "condition not met in 3 s");
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// An ADO's bytes: the given hex, then zeros up to its length.
    /// </summary>
    public static byte[] Bytes(string hex, int length)
    {
        var bytes = new byte[length];
        // The hex must have an even length and fit in length; for example Bytes("E60A", 10) gives
        // E6, 0A and eight zeros.
        Convert.FromHexString(hex).CopyTo(bytes, 0);
        return bytes;
    }
}
