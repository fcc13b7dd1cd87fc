// Plays the part of the host application that loads the device service, which can't be had:
// dotnet run --project example -- example/hardware.json [fast]
using IDEA.CommonModels;
using IDEA.Hardware.Services;
using Newtonsoft.Json;
using PrinoLia.Enums;
using PrinoLia.Generator;
using PrinoLia.Services;
using Serilog;

Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Console().CreateLogger();
// Fast mode is on only when the second argument is exactly "fast"; any other second argument, or
// none, leaves it off.
bool fastMode = args.Length > 1 && args[1] == "fast";
var configuration = JsonConvert.DeserializeObject<List<HardwareSerializableDescriptor>>(File.ReadAllText(args[0]))!;

var service = new MagGeneratorService();
var generators = new List<MagGenerator>();
// The handler runs once for each opened device. Each ".Result" blocks until that read finishes, so
// the next device's handler and the rest of the program wait on these reads.
service.OnDeviceConnected += (_, e) =>
{
    var generator = (MagGenerator)((DeviceOpenedEventArgs)e).Device;
    generators.Add(generator);
    Log.Information("{Name} type description: {Value}", generator.Name, generator.ADOReadMAGTypeDescription().Result);
    Log.Information("{Name} bus interface version: {Value}", generator.Name, generator.ADOReadMAGBusInterfaceVersion().Result);
    Log.Information("{Name} generator version: {Value}", generator.Name, generator.ADOReadGeneratorVersion().Result);
    Log.Information("{Name} bus adapter information: {Value}", generator.Name, generator.ADOReadBusAdapterInformation().Result);
    Log.Information("{Name} operating data: {Value}", generator.Name, generator.ADO90ReadOperatingData().Result);
    Log.Information("{Name} fault: {Value}", generator.Name, generator.ADO53ReadError());
    Log.Information("{Name} data record and frequency set: {Value}", generator.Name, generator.ADO5ReadDataAndFrequency().Result);
    Log.Information("{Name} data record extension 1: {Value}", generator.Name, generator.ADOReadDataRecordExtension(ReadableADO.DataRecordExtension1).Result);
    Log.Information("{Name} advanced weld results: {Value}", generator.Name, generator.ADO91ReadAdvancedWeldResults().Result);
};
// Each descriptor from the file is wrapped in a MagGeneratorDescriptor, so the devices are opened
// in the file's order.
service.OpenDevices(configuration.Select(descriptor => new MagGeneratorDescriptor(descriptor)));

// Switching in the cyclic packet, as opening does, reaches the generators with the next packets.
int cyclicDelay = 2 * MagGenerator.PacketRate / 1000;
// Thread.Sleep reads cyclicDelay as milliseconds. For example, a PacketRate of 50000 gives 100,
// and integer division makes any PacketRate below 500 give 0.
Thread.Sleep(cyclicDelay);
service.TurnOnAllSonotrodes(fastMode);
// Waits again, so the status logged below comes from packets sent after the switch-on.
Thread.Sleep(cyclicDelay);
foreach (var generator in generators)
    Log.Information("{Name} ultrasonic on: {On}, welding: {Welding}, faulted: {Faulted}", generator.Name, generator.IsUltrasonicOn(), generator.IsWelding(), generator.IsFaulted());
service.TurnOffAllSonotrodes(fastMode);
Thread.Sleep(cyclicDelay);

// generators[i] is taken to be device i of the service. That holds only if OnDeviceConnected fired
// in the same order in which the devices were opened.
for (int i = 0; i < service.DevCount; i++)
{
    Log.Information("{Name} complete welding results: {Value}", generators[i].Name, await service.GetWeldingResultsAsync(i));
    Log.Information("{Name} last weld results: {Value}", generators[i].Name, generators[i].ADO11ReadWeldingResults());
}
service.CloseDevices();
// Flushes the console sink so that buffered log lines are written before the process ends.
Log.CloseAndFlush();
