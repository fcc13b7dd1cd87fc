// Stand-in for a generator (a device): dotnet run --project stubs/GeneratorStandIn -- <loopback address> <data file>
using System.Net;
using GeneratorStandIn;

using var generator = new StandInGenerator(IPAddress.Parse(args[0]), args[1]);
generator.Start();
Console.WriteLine($"Generator stand-in listening on {args[0]}:44818");
Thread.Sleep(Timeout.Infinite);
