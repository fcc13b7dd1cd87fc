/*
 * Opens, configures and drives MAG ultrasonic generators for the base device service. OpenDevice
 * builds each generator from its descriptor, reads a UDP port override and a JSON settings node,
 * connects, then writes the data sets, frequency set, active indices, behavior and an
 * ultrasonics-off command, in that order. The public methods go through GetGenerator, which checks
 * the index, connection and enabled state before any generator call. Welding results can be read
 * directly or on a thread-pool task.
 */
using IDEA.CommonModels;
using IDEA.Hardware.Devices;
using IDEA.Hardware.Services;
using Newtonsoft.Json;
using PrinoLia.Generator;
using Serilog;

namespace PrinoLia.Services
{
    public class MagGeneratorService : DeviceService<MagGenerator, MagGeneratorDescriptor>
    {
        public override HardwareDeviceType DeviceType => HardwareDeviceType.MagGenerator;

        public override event EventHandler? OnDeviceConnected;
        /// <summary>
        /// Only OnDeviceConnected keeps its handlers; the empty add and remove accessors here and
        /// below discard any subscription, so these events never reach a subscriber.
        /// </summary>
        public override event EventHandler? OnDeviceDisconnected
        {
            add { }
            remove { }
        }

        public override event EventHandler? OnDeviceOpenError
        {
            add { }
            remove { }
        }

        public override event EventHandler OnDeviceCloseError
        {
            add { }
            remove { }
        }

        public MagGeneratorService()
        { }

        protected override void KillDevice(MagGenerator device)
        {
            // Disconnect failures are logged and swallowed, so one failing device cannot stop the
            // base service from killing the others.
            try
            {
                device.Disconnect();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to kill device: {@Device}", device);
            }
        }

        protected override MagGenerator OpenDevice(MagGeneratorDescriptor device)
        {
            // Every generator uses port 2222 in implicit mode; a disabled descriptor returns this
            // unconnected instance, which GetGenerator then rejects.
            MagGenerator dev = new(device.Connection.IPAddress, 2222, Enums.EthernetIPConnectionMode.Implicit)
            {
                Name = device.Name
            };
            if (!device.Enabled)
                return dev;

            dev.IsEnabled = true;

            try
            {
                // A missing override node ends setup before Connect, leaving the device enabled
                // but not connected.
                if (!device.Data.TryGetValue("udpImplicitPortOverride", out object port))
                {
                    Log.Error("Could not find node udpImplicitPortOverride");
                    return dev;
                }
                // Only a long value is used, since the JSON reader yields integers as long; any
                // other type skips the override and setup goes on.
                if (port is long u16Port)
                {
                    dev.UdpPortOverride = (ushort)u16Port;
                    Serilog.Log.Debug("Using UDP Port Override ({Port}) for gallenix device: {Name}", u16Port, device.Name);
                }

                if (!device.Data.TryGetValue("magSettings", out object magSettings))
                {
                    Log.Error("Could not find node magSettings");
                    return dev;
                }
                if (magSettings is null)
                {
                    Log.Error("MagSettings .json object is null");
                    return dev;
                }

                // The settings node is turned back into JSON text and deserialized into
                // MagSettings.
                var data = JsonConvert.DeserializeObject<Models.MagSettings>(magSettings.ToString() ?? "");
                if (data is null)
                {
                    Log.Error("Could not parse MagSettings");
                    return dev;
                }

                // Connect must come before the writes, since each write goes to the connected
                // unit.
                dev.Connect(true);
                foreach (var gs in data.GeneralSettings)
                {
                    dev.ADODataSetWrite(gs);
                }
                dev.ADOFrequencySetWrite(Enums.WriteableADO.FrequencySet1, data.FrequencySettings);
                // The data record and frequency set indices are selected only after the general
                // data sets and frequency set 1 have been written.
                dev.ADO6SetDataAndFrequency(data.DataRecordIndex, data.FrequencySetIndex);
                dev.ADO15SetBehavior(data.Behavior);

                dev.WriteCOD1(false, Enums.CODUltrasonicType.Standard, Enums.UltrasonicOnOff.Off, 100, true);

                // Raised only when every write succeeded; after an exception the unit is
                // disconnected, so GetGenerator rejects it.
                OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(dev));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "unable to open mag device {@Device}", device);
                if (dev.IsConnected)
                    dev.Disconnect();
            }
            return dev;
        }

        public void TurnOnSonotrode(int index, bool fastMode, int waitTime = 2000)
        {
            var gen = GetGenerator(index);
            var sw = System.Diagnostics.Stopwatch.StartNew();

            // Busy-polls until the generator is ready; if it is not ready within waitTime
            // milliseconds (2000 by default), the loop ends silently without turning ultrasonics
            // on or throwing.
            while (sw.Elapsed.TotalMilliseconds < waitTime)
            {
                if (gen.CanTurnUltrasonicON(true))
                {
                    gen.TurnUltrasonicsON(!fastMode);
                    break;
                }
            }
        }

        public void TurnOnAllSonotrodes(bool fastMode, int waitTime = 2000)
        {
            // Devices are handled one after another, so with three devices this can take up to
            // three times waitTime, and an exception from one index stops the loop.
            for (int i = 0; i < DevCount; i++)
            {
                TurnOnSonotrode(i, fastMode, waitTime);
            }
        }

        public void TurnOffSonotrode(int index, bool fastMode)
        {
            var gen = GetGenerator(index);

            gen.TurnUltrasonicsOFF(!fastMode);
        }

        private MagGenerator GetGenerator(int index)
        {
            if (index >= DevCount)
                throw new InvalidOperationException("Index greater than device count");

            var gen = DevCollection[index];
            // Connection is checked before the enabled flag, so a device that is neither raises
            // MagNotConnectedException.
            if (!gen.IsConnected)
                throw new Models.MagNotConnectedException(index);

            if (!gen.IsEnabled)
                throw new Models.MagDisabledException(index);

            return gen;
        }

        public void TurnOffAllSonotrodes(bool fastMode)
        {
            for (int i = 0; i < DevCount; i++)
            {
                TurnOffSonotrode(i, fastMode);
            }
        }

        public Models.MagCompleteWeldingResult GetWeldingResults(int index, int waitTime = 2000)
        {
            var gen = GetGenerator(index);
            return gen.ADO92ReadCompleteWeldingResults();
        }

        public async Task<Models.MagCompleteWeldingResult> GetWeldingResultsAsync(int index, int waitTime = 2000)
        {
            // Runs the blocking read on the thread pool; exceptions from GetGenerator surface when
            // the task is awaited.
            return await Task.Run(() =>
            {
                return GetWeldingResults(index, waitTime);
            });
        }
    }
}
