/*
 * Drives a welding generator over EtherNet/IP through an EEIPClient. Connect or ConnectAsync
 * registers a session and configures both assembly directions; in implicit mode it also opens a
 * cyclic I/O connection with ForwardOpen. UpdateStatus decodes the status word and measurements
 * from the T->O assembly (instance 100), taking them either from the cyclic input buffer or from
 * an explicit read. WriteCOD1 places start, stop and fault-acknowledge commands in the O->T
 * assembly (instance 150). Parameters and results travel as little-endian byte blocks through
 * WriteADO and ReadADO, and many async variants just run the blocking method on the thread pool.
 */
using IDEA.CommonModels;
using IDEA.Hardware.Devices;
using Sres.Net.EEIP;
using System.Text;
using PrinoLia.Enums;
using PrinoLia.Models;

namespace PrinoLia.Generator;

public class MagGenerator : Device
{
    /// <summary>
    /// Every ADO access addresses attribute AttributeID of instance (int)ado in class ClassID, so
    /// the ADO enum values double as instance numbers.
    /// </summary>
    public const int ClassID = 162;
    public const int AttributeID = 5;
    /// <summary>
    /// The originator writes commands to AssemblyOTInstance and reads status from
    /// AssemblyTOInstance. SetupImplicitConnectionData binds these two numbers to the O-&gt;T and
    /// T-&gt;O directions, and the explicit assembly reads and writes use the same numbers.
    /// </summary>
    public const int AssemblyOTInstance = 150;
    public const int AssemblyTOInstance = 100;
    /// <summary>
    /// Passed unchanged as the requested packet rate for both directions of the implicit
    /// connection.
    /// </summary>
    public const int PacketRate = 50_000;
    /// <summary>
    /// One client is shared by the keep-alive thread, the cyclic I/O buffers and all explicit
    /// requests. It is created once, so every reconnect reuses the same instance.
    /// </summary>
    public readonly EEIPClient EEIPClient;

    /// <summary>
    /// Fixed in the constructor. It decides whether Connect calls ForwardOpen, whether Disconnect
    /// calls ForwardClose, and whether WriteCOD1 may use the cyclic output buffer.
    /// </summary>
    private EthernetIPConnectionMode MagConnectionMode;
    /// <summary>
    /// Holds the most recently started keep-alive thread. KeepAlive compares the current thread
    /// against this field and exits once it has been superseded.
    /// </summary>
    private Thread _keepAliveThread;

    public string IPAddress { get; private set; }
    /// <summary>
    /// Used as both OriginatorUDPPort and TargetUDPPort when the connection data are set up, so a
    /// change takes effect only at the next Connect.
    /// </summary>
    public ushort UdpPortOverride { get; set; }
    /// <summary>
    /// A single mutable object that UpdateStatus refills in place. The Can/Is queries read it right
    /// after refreshing it.
    /// </summary>
    public MagGeneratorStatus Status { get; private set; }

    /// <summary>
    /// Only validates and stores the settings; no network traffic happens until Connect or
    /// ConnectAsync.
    /// </summary>
    public MagGenerator(string ipaddress, ushort udpPort = 2222, EthernetIPConnectionMode magConnectionMode = EthernetIPConnectionMode.Implicit)
    {
        if (string.IsNullOrEmpty(ipaddress))
            throw new ArgumentException($"'{nameof(ipaddress)}' cannot be null or empty.", nameof(ipaddress));

        Name = "MAG Generator";
        IPAddress = ipaddress;
        MagConnectionMode = magConnectionMode;
        UdpPortOverride = udpPort;
        EEIPClient = new EEIPClient();
        Status = new MagGeneratorStatus();
    }

    /// <summary>
    /// Runs only on the thread started by Connect. Every 10 s it reads the O-&gt;T assembly
    /// explicitly so the session sees traffic. Errors are logged and the loop continues.
    /// IsConnected is only checked after the sleep, so the thread can outlive a disconnect by up to
    /// 10 s. It also ends then once a later Connect has started another.
    /// </summary>
    private void KeepAlive()
    {
        while (IsConnected && _keepAliveThread == Thread.CurrentThread)
        {
            try
            {
                // The returned assembly data is discarded; only the request itself matters here.
                EEIPClient.AssemblyObject.getInstance(AssemblyOTInstance);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Keep alive error for mag");
            }

            Thread.Sleep(10000);
        }
    }

    /// <summary>
    /// The new address is used only by the next RegisterSession. A session that is already open
    /// keeps talking to the old address until Disconnect and Connect.
    /// </summary>
    internal void SetIPAddress(string ipAddress)
    {
        if (string.IsNullOrEmpty(ipAddress))
            throw new ArgumentException($"'{nameof(ipAddress)}' cannot be null or empty.", nameof(ipAddress));
        IPAddress = ipAddress;
    }

    /// <summary>
    /// Runs the same sequence as Connect, with the blocking session and assembly calls moved to the
    /// thread pool. It starts no keep-alive thread. Failures are logged rather than thrown, so
    /// callers must check IsConnected afterwards.
    /// </summary>
    public async Task ConnectAsync(bool printAssemblies = false)
    {
        // Cleared first so that a failure anywhere below leaves the device marked disconnected.
        // While the attempt runs, the write methods that check IsConnected do nothing and the
        // readers throw.
        IsConnected = false;
        try
        {
            Serilog.Log.Debug("EEIP register session to ip: {Ip}", IPAddress);
            await Task.Run(() =>
            {
                return EEIPClient.RegisterSession(IPAddress);
            });

            if (printAssemblies)
            {
                await Task.Run(() =>
                {
                    PrintDataInstance(AssemblyOTInstance);
                    PrintDataInstance(AssemblyTOInstance);
                });
            }
            SetupImplicitConnectionData();   //Setup the implicit connection data (Sizes and other header information)
            // Implicit mode needs ForwardOpen to start the cyclic exchange with the sizes just
            // detected. Explicit mode works with the registered session alone.
            if (MagConnectionMode == EthernetIPConnectionMode.Implicit)
            {
                Serilog.Log.Debug("EEIP Client T_O length: {TOL}, O_T_Length: {OTL}", EEIPClient.T_O_Length, EEIPClient.O_T_Length);
                EEIPClient.ForwardOpen();
                Serilog.Log.Debug("EEIP Client ForwardOpen OK");
            }
            // Set only after every step above has succeeded; UpdateStatus below returns
            // immediately without it.
            IsConnected = true;

            // Called without arguments, so in this path it decodes the cyclic input buffer rather
            // than doing an explicit assembly read.
            UpdateStatus();
            Serilog.Log.Debug("EEIP Client connected successfully!");
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to connect to mag generator");
        }
    }
    /// <summary>
    /// Blocking connect. An exception from session registration, the optional dump, length
    /// detection or ForwardOpen is logged and swallowed, leaving IsConnected false. An earlier
    /// keep-alive thread then ends at its next check.
    /// </summary>
    public void Connect(bool printAssemblies = false)
    {
        IsConnected = false;
        try
        {
            Serilog.Log.Debug("EEIP register session to ip: {Ip}", IPAddress);
            EEIPClient.RegisterSession(IPAddress);
            
            if (printAssemblies)
            {
                // Optional debug dump of both assemblies through explicit reads, done before the
                // implicit connection is configured.
                PrintDataInstance(AssemblyOTInstance);
                PrintDataInstance(AssemblyTOInstance);
            }
            SetupImplicitConnectionData();   //Setup the implicit connection data (Sizes and other header information)
            if (MagConnectionMode == EthernetIPConnectionMode.Implicit)
            {
                Serilog.Log.Debug("EEIP Client T_O length: {TOL}, O_T_Length: {OTL}", EEIPClient.T_O_Length, EEIPClient.O_T_Length);
                EEIPClient.ForwardOpen();
                Serilog.Log.Debug("EEIP Client ForwardOpen OK");
            }
            IsConnected = true;

            UpdateStatus();

            // Each successful Connect starts a new background thread. It ends on its own once
            // IsConnected turns false or a later Connect replaces it.
            _keepAliveThread = new Thread(KeepAlive);
            _keepAliveThread.IsBackground = true;
            _keepAliveThread.Start();

            Serilog.Log.Debug("EEIP Client connected successfully!");
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to connect to mag generator");
        }
    }
    /// <summary>
    /// In implicit mode the cyclic connection is closed first, then the session. IsConnected
    /// becomes false only if both calls succeed; after an exception it keeps its value and the
    /// error is only logged.
    /// </summary>
    public async Task DisconnectAsync()
    {
        try
        {
            if (MagConnectionMode == EthernetIPConnectionMode.Implicit)
            {
                await Task.Run(() =>
                {
                    EEIPClient.ForwardClose();
                });
            }
            await Task.Run(() =>
            {
                EEIPClient.UnRegisterSession();
            });
            IsConnected = false;
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to disconnect from mag generator");
        }
    }

    /// <summary>
    /// If ForwardClose throws, UnRegisterSession is not attempted and IsConnected keeps its value.
    /// Clearing IsConnected also lets the keep-alive loop end.
    /// </summary>
    public void Disconnect()
    {
        try
        {
            if (MagConnectionMode == EthernetIPConnectionMode.Implicit)
            {
                EEIPClient.ForwardClose();
            }
            EEIPClient.UnRegisterSession();
            IsConnected = false;
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to disconnect from mag generator");
        }
    }

    /// <summary>
    /// Runs the blocking command on the thread pool. With useImplicit true in implicit mode, the
    /// command only changes the output buffer and returns quickly.
    /// </summary>
    public async Task TurnUltrasonicOnAsync(bool useImplicit = true)
    {
        await Task.Run(() =>
        {
            TurnUltrasonicsON(useImplicit);
        });
    }
    public async Task TurnUltrasonicOffAsync(bool useImplicit = true)
    {
        await Task.Run(() =>
        {
            TurnUltrasonicsOFF(useImplicit);
        });
    }
    /// <summary>
    /// Sends COD1 with no fault acknowledge, the standard type and bit 0 clear for on, keeping the
    /// analog control value at its default of 100.
    /// </summary>
    public void TurnUltrasonicsON(bool useImplicit = true)
    {
        WriteCOD1(false, CODUltrasonicType.Standard, UltrasonicOnOff.On, useImplicitWrite: useImplicit);
    }
    public void TurnUltrasonicsOFF(bool useImplicit = true)
    {
        WriteCOD1(false, CODUltrasonicType.Standard, UltrasonicOnOff.Off, useImplicitWrite: useImplicit);
    }
    /// <summary>
    /// The flag is inverted because UpdateStatus takes useExplicitMessage: true here reads the
    /// cyclic buffer and false forces an explicit assembly read. Starting is allowed only with UDP
    /// and fault clear, ready set and ultrasound off; for example word 0x0010 gives true and 0x0110
    /// gives false.
    /// </summary>
    public bool CanTurnUltrasonicON(bool useImplicitMessage = true)
    {
        UpdateStatus(!useImplicitMessage);
        return !Status.UDP && !Status.FaultPending && Status.ReadyNextUSON && !Status.UsonicsOn;
    }
    /// <summary>
    /// Results count as readable whenever the UDP bit is clear; ADO11ReadWeldingResults refuses on
    /// the same bit.
    /// </summary>
    public bool CanRetrieveWeldingResults(bool useImplicitMessage = true)
    {
        UpdateStatus(!useImplicitMessage);
        return !Status.UDP;
    }
    public bool IsFaulted(bool useImplicitMessage = true)
    {
        UpdateStatus(!useImplicitMessage);
        return Status.FaultPending;
    }
    /// <summary>
    /// Welding means ultrasound is on while the ready bit is clear. For example word 0x0008 gives
    /// true and 0x0018 gives false.
    /// </summary>
    public bool IsWelding(bool useImplicitMessage = true)
    {
        UpdateStatus(!useImplicitMessage);
        return Status.UsonicsOn && !Status.ReadyNextUSON;
    }
    public bool IsUltrasonicOn(bool useImplicitMessage = true)
    {
        UpdateStatus(!useImplicitMessage);
        return Status.UsonicsOn;
    }

    public async Task ADO6SetDataAndFrequencyAsync(int dataRecordIndex, int frequencySetIndex)
    {
        await Task.Run(() =>
        {
            ADO6SetDataAndFrequency(dataRecordIndex, frequencySetIndex);
        });
    }
    /// <summary>
    /// Does nothing when disconnected. An index above 16 throws before anything is written, and
    /// each index occupies one byte of the two-byte payload.
    /// </summary>
    public void ADO6SetDataAndFrequency(int dataRecordIndex, int frequencySetIndex)
    {
        if (!IsConnected)
            return;

        if (dataRecordIndex > 16)
            throw new InvalidOperationException($"Data record index must be in range 1-16");
        if (frequencySetIndex > 16)
            throw new InvalidOperationException($"frequency index must be in range 1-16");
        try
        {
            // Byte 0 holds the data record index and byte 1 the frequency set index, so (3, 5) is
            // sent as 03 05.
            byte[] buffer = new byte[2];
            buffer[0] = (byte)dataRecordIndex;
            buffer[1] = (byte)frequencySetIndex;

            // WriteADO logs and swallows its own transport errors, so a failed write shows up only
            // in the log.
            WriteADO(WriteableADO.DefaultDataRecordAndFrequency, buffer); //ADO 6 default data record and frequency set
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to set default datafrequency set");
        }
    }
    public async Task ADO15SetBehaviorAsync(MagBehavior behavior)
    {
        await Task.Run(() =>
        {
            ADO15SetBehavior(behavior);
        });
    }
    /// <summary>
    /// Packs the behavior flags into one 16-bit word and sends it as the first two bytes of a
    /// 10-byte block. When disconnected, nothing is sent.
    /// </summary>
    public void ADO15SetBehavior(MagBehavior behavior)
    {
        if (!IsConnected)
            return;
        try
        {
            // Bit layout: 15 disable overload at end, 14 disable frequency error, 11 analog
            // control by bus, 10 data set by bus, 9 type by bus, 8 on by bus, 7 CSV export, 5-6
            // analog input mode, 1-4 key lock mode, 0 continuous. With only DataSetByBus and
            // USTOnByBus set, the word is 0x0500.
            int ado15Value = Convert.ToInt32(behavior.DisableOverloadAtEnd) << 15;
            ado15Value |= Convert.ToInt32(behavior.DisableFrequencyError) << 14;
            ado15Value |= Convert.ToInt32(behavior.AnalogControlByBus) << 11;
            ado15Value |= Convert.ToInt32(behavior.DataSetByBus) << 10;
            ado15Value |= Convert.ToInt32(behavior.USTypeByBus) << 9;
            ado15Value |= Convert.ToInt32(behavior.USTOnByBus) << 8;
            ado15Value |= Convert.ToInt32(behavior.CSVExport) << 7;
            ado15Value |= (int)behavior.AnalogInputMode << 5;
            ado15Value |= (int)behavior.KeyLockMode << 1;
            ado15Value |= Convert.ToInt32(behavior.IsContinous);

            Serilog.Log.Information("Write {Register:X4} to behavior register (ADO 15)", ado15Value);
            //Make sure that all unused bytes is set to 0.
            byte[] data = new byte[10];
            // Little-endian, low byte first, so 0x0500 goes out as 00 05 followed by eight zero
            // bytes.
            data[1] = (byte)(ado15Value >> 8);
            data[0] = (byte)ado15Value;
            data[3] = 0;
            data[2] = 0;
            data[5] = 0;
            data[4] = 0;
            data[7] = 0;
            data[6] = 0;
            data[9] = 0;
            data[8] = 0;
            WriteADO(WriteableADO.GeneratorSystemSettings, data);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to write behavior to mag device");
        }
    }
    public async Task ADODataSetWriteAsync(MagGeneralSettings generalSettings)
    {
        await Task.Run(() =>
        {
            ADODataSetWrite(generalSettings);
        });
    }
    /// <summary>
    /// The ADO range is checked before the connection, so a wrong ADO throws even when
    /// disconnected. Any enum value between DataRecord1 and DataRecord16 passes the check.
    /// </summary>
    public void ADODataSetWrite(MagGeneralSettings generalSettings)
    {
        if (generalSettings.WriteableADO < WriteableADO.DataRecord1 || generalSettings.WriteableADO > WriteableADO.DataRecord16)
            throw new InvalidOperationException($"ADO must be in range of: WriteableADO.DataRecord1 - WriteableADO.DataRecord16");

        if (!IsConnected)
            return;

        try
        {
            WriteADO(generalSettings.WriteableADO, GetDataSetData(generalSettings));
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to write dataset: {Ado}", generalSettings.WriteableADO);
        }
    }
    /// <summary>
    /// Builds the 44-byte data record. Byte 0 holds the calibration pulse in bits 0-1, the
    /// net-energy flag in bit 2 and the analog input mode from bit 3, and byte 2 holds the welding
    /// mode. Four little-endian 16-bit words follow: welding value at 4, maximum US time at 10,
    /// amplitude at 12 and max power loss at 14; everything else stays zero.
    /// </summary>
    private static byte[] GetDataSetData(MagGeneralSettings generalSettings)
    {
        byte[] buffer = new byte[44];
        buffer[0] = (byte)generalSettings.CalibrationPulse;
        buffer[0] |= (byte)(Convert.ToInt32(generalSettings.NetEnergyCalculation) << 2);
        buffer[0] |= (byte)((byte)generalSettings.AnalogInputMode << 3);
        buffer[1] = 0; //Not used
        buffer[2] = (byte)generalSettings.WeldingMode;
        buffer[3] = 0; //Not used
        // For example, WeldingValue 1000 (0x03E8) gives byte 4 = E8 and byte 5 = 03. Bits above
        // the low 16 are dropped.
        buffer[4] = (byte)generalSettings.WeldingValue;
        buffer[5] = (byte)(generalSettings.WeldingValue >> 8);
        buffer[6] = 0; //Not used
        buffer[7] = 0; //Not used
        buffer[8] = 0; //Not used 
        buffer[9] = 0; //Not used
        buffer[10] = (byte)generalSettings.MaximumUSTime;
        buffer[11] = (byte)(generalSettings.MaximumUSTime >> 8);
        buffer[12] = (byte)generalSettings.Amplitude;
        buffer[13] = (byte)(generalSettings.Amplitude >> 8);
        buffer[14] = (byte)generalSettings.MaxPowerLoss;
        buffer[15] = (byte)(generalSettings.MaxPowerLoss >> 8);
        buffer[16] = 0; //Not used
        buffer[17] = 0; //Not used
        buffer[18] = 0; //Not used
        buffer[19] = 0; //Not used
        buffer[20] = 0; //Not used
        buffer[21] = 0; //Not used
        buffer[22] = 0; //Not used
        buffer[23] = 0; //Not used
        buffer[24] = 0; //Not used
        buffer[25] = 0; //Not used
        buffer[26] = 0; //Not used
        buffer[27] = 0; //Not used
        buffer[28] = 0; //Not used
        buffer[29] = 0; //Not used
        buffer[30] = 0; //Not used
        buffer[31] = 0; //Not used
        buffer[32] = 0; //Not used
        buffer[33] = 0; //Not used
        buffer[34] = 0; //Not used
        buffer[35] = 0; //Not used
        buffer[36] = 0; //Not used
        buffer[37] = 0; //Not used
        buffer[38] = 0; //Not used
        buffer[39] = 0; //Not used
        buffer[40] = 0; //Not used
        buffer[41] = 0; //Not used
        buffer[42] = 0; //Not used 
        buffer[43] = 0; //Not used
        return buffer;
    }
    public async Task ADOFrequencySetWriteAsync(WriteableADO ado, MagFrequencySettings freqSettings)
    {
        await Task.Run(() =>
        {
            ADOFrequencySetWrite(ado, freqSettings);
        });
    }
    /// <summary>
    /// The range is checked before the connection, so an ADO outside FrequencySet1..FrequencySet16
    /// throws even when disconnected.
    /// </summary>
    public void ADOFrequencySetWrite(WriteableADO ado, MagFrequencySettings freqSettings)
    {
        if (ado < WriteableADO.FrequencySet1 || ado > WriteableADO.FrequencySet16)
            throw new InvalidOperationException($"ADO must be in range from: WriteableADO.FrequencySet1 - WriteableADO.FrequencySet16");

        if (!IsConnected)
            return;

        try
        {
            WriteADO(ado, GetFrequencySettingsData(freqSettings));
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to write frequencySet: {Ado}", ado);
        }
    }
    /// <summary>
    /// Builds the 18-byte frequency set. The frequency mode goes in byte 0. Byte 1 takes the
    /// regulation flag at bit 2 ORed with the ramp value. StopFrequencySet is written as a
    /// little-endian word at bytes 14-15, and all other bytes are zero.
    /// </summary>
    private static byte[] GetFrequencySettingsData(MagFrequencySettings freqSettings)
    {
        byte[] buffer = new byte[18];
        buffer[0] = 0;
        buffer[0] |= (byte)freqSettings.FrequencyMode;
        buffer[1] = (byte)(Convert.ToInt32(freqSettings.FrequencyRegulation) << 2);
        buffer[1] |= (byte)freqSettings.AmplitudeIncreaseRamp;
        buffer[2] = 0;  //Not used
        buffer[3] = 0;
        buffer[4] = 0;
        buffer[5] = 0;
        buffer[6] = 0;
        buffer[7] = 0;
        buffer[8] = 0;
        buffer[9] = 0;
        buffer[10] = 0;
        buffer[11] = 0;
        buffer[12] = 0;
        buffer[13] = 0;
        buffer[14] = (byte)freqSettings.StopFrequencySet;
        buffer[15] = (byte)(freqSettings.StopFrequencySet >> 8);
        buffer[16] = 0;
        buffer[17] = 0;
        return buffer;
    }

    /// <summary>
    /// Throws only when disconnected. A failed read returns (-1, -1) instead of rethrowing: the
    /// empty array from ReadADO raises an index exception on data[0], which is caught and logged.
    /// </summary>
    public async Task<(int Data, int Frequency)> ADO5ReadDataAndFrequency()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var data = await ReadADOAsync(ReadableADO.CurrentDataRecordAndFrequency);
            return (data[0], data[1]);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO5");
        }
        return (-1, -1);
    }

    public async Task<WeldingResults> ADO11ReadWeldingResultsAsync()
    {
        return await Task.Run(() =>
        {
            return ADO11ReadWeldingResults();
        });
    }
    /// <summary>
    /// Reads three ADOs in sequence and assembles one result. The UDP check uses the Status cached
    /// by the last UpdateStatus, not a fresh read.
    /// </summary>
    public WeldingResults ADO11ReadWeldingResults()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        if (Status.UDP)
            throw new InvalidOperationException("Could not read welding results, UDP status bit is set");
        try
        {
            // ReadADO returns an empty array on failure, so a failed read surfaces as an index
            // exception below, which is logged and rethrown.
            var ado16 = ReadADO(ReadableADO.WeldCounter);
            var ado17 = ReadADO(ReadableADO.WeldingProcess);
            var ado1822 = ReadADO(ReadableADO.WeldingResults);

            // The counter comes from EEIPClient.ToUshort over the first ADO. The second ADO
            // supplies the type and two single bytes. The third supplies ten little-endian 16-bit
            // words at even offsets 0 to 18; for example bytes E8 03 become 1000.
            return new WeldingResults(EEIPClient.ToUshort(ado16),
                                            (UltrasonicType)ado17[0],
                                            ado17[1],
                                            ado17[2],
                                            (ado1822[1] << 8) | ado1822[0],
                                            (ado1822[3] << 8) | ado1822[2],
                                            (ado1822[5] << 8) | ado1822[4],
                                            (MagEndOfWelding)((ado1822[7] << 8) | ado1822[6]),
                                            (MagQualityLimit)((ado1822[9] << 8) | ado1822[8]),
                                            (MagErrorType)((ado1822[11] << 8) | ado1822[10]),
                                            (ado1822[13] << 8) | ado1822[12],
                                            (ado1822[15] << 8) | ado1822[14],
                                            (ado1822[17] << 8) | ado1822[16],
                                            (ado1822[19] << 8) | ado1822[18],
                                            (ado1822[21] << 8) | ado1822[20]);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read welding results");
            throw;
        }
    }

    public async Task<MagError> ADO53ReadErrorAsync()
    {
        return await Task.Run(() =>
        {
            return ADO53ReadError();
        });
    }
    /// <summary>
    /// Takes four error codes from bytes 1, 2, 4 and 5 of the fault ADO; bytes 0 and 3 are not
    /// read.
    /// </summary>
    public MagError ADO53ReadError()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var ado57 = ReadADO(ReadableADO.MagFault);
            return new MagError((MagErrorType)ado57[1], (MagErrorType)ado57[2], (MagErrorType)ado57[4], (MagErrorType)ado57[5]);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read mag error");
            throw;
        }
    }
    /// <summary>
    /// Combines three bytes of the type description with five of the nominal values; the last two
    /// constructor arguments are fixed at 1.
    /// </summary>
    public async Task<MagTypeDescription> ADOReadMAGTypeDescription()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var ado60 = await ReadADOAsync(ReadableADO.MagTypeDescription);
            var ado61 = await ReadADOAsync(ReadableADO.MagNominalValues);
            return new MagTypeDescription(ado60[0], ado60[1], ado60[2], ado61[0], ado61[1], ado61[2], ado61[3], ado61[4], 1, 1);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO59,60");
            throw;
        }
    }
    /// <summary>
    /// The serial number comes from EEIPClient.ToUint and is cast to int, so values above
    /// int.MaxValue become negative.
    /// </summary>
    public async Task<MagBusInterfaceVersion> ADOReadMAGBusInterfaceVersion()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var ado62 = await ReadADOAsync(ReadableADO.BusInterfaceHardwareSN);
            var ado63 = await ReadADOAsync(ReadableADO.BusInterfaceVersion);
            var ado64 = await ReadADOAsync(ReadableADO.BusInterfaceObjectVersion);

            // Bytes 2 to 5 form a little-endian 32-bit value, so 01 02 03 04 gives 0x04030201.
            // Bytes 0 and 1 are passed on separately.
            int date = ado63[5] << 24;
            date |= ado63[4] << 16;
            date |= ado63[3] << 8;
            date |= (ado63[2]);

            int version = ado64[1] << 8;
            version |= ado64[0];
            return new MagBusInterfaceVersion((int)EEIPClient.ToUint(ado62), ado63[0], ado63[1], date, version);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO62,63,64");
            throw;
        }
    }
    public async Task<MagGeneratorVersion> ADOReadGeneratorVersion()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var ado65 = await ReadADOAsync(ReadableADO.MagHardwareId);
            // Six little-endian bytes form a 48-bit id. The two high bytes are widened to ulong
            // before shifting because an int shift count is taken modulo 32, so a shift by 32 or
            // 40 would not move them.
            ulong hardwareId = (ulong)ado65[5] << 40 | (ulong)ado65[4] << 32 | (uint)ado65[3] << 24 | (uint)ado65[2] << 16 | (uint)ado65[1] << 8 | ado65[0];
            var ado66 = await ReadADOAsync(ReadableADO.MagVersionP);
            var ado67 = await ReadADOAsync(ReadableADO.MagVersionR);
            var ado68 = await ReadADOAsync(ReadableADO.MagVersionB);
            var ado69 = await ReadADOAsync(ReadableADO.MagObjectVersion);
            var ado70 = await ReadADOAsync(ReadableADO.MagGallenixSN);

            // Each version block passes byte 1 and then byte 0, followed by a 32-bit value from
            // bytes 2 to 5 via GetSoftwareVersion. The serial number bytes are decoded with
            // Encoding.Default.
            return new MagGeneratorVersion(hardwareId, new MagVersionX(ado66[1], ado66[0], GetSoftwareVersion(ado66)), new MagVersionX(ado67[1], ado67[0], GetSoftwareVersion(ado67)), new MagVersionX(ado68[1], ado68[0], GetSoftwareVersion(ado68)), (ado69[1] << 8) | ado69[0], Encoding.Default.GetString(ado70));
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO65-70");
            throw;
        }
    }
    public async Task<MagBusAdapterInformation> ADOReadBusAdapterInformation()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var ado71 = await ReadADOAsync(ReadableADO.BusAdaperInformation1);
            var ado72 = await ReadADOAsync(ReadableADO.BusAdaperInformation2);

            return new MagBusAdapterInformation((ado71[1] << 8) | ado71[0], Encoding.Default.GetString(ado72));
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO71,72");
            throw;
        }
    }

    /// <summary>
    /// Accepts only data-record-extension ADOs. Bytes 2 and 3 carry the amplitude profile mode and
    /// a single-byte value; bytes 0-1 are skipped.
    /// </summary>
    public async Task<MagDataRecordExtension> ADOReadDataRecordExtension(ReadableADO ado)
    {
        if (ado < ReadableADO.DataRecordExtension1 || ado > ReadableADO.DataRecordExtension16)
            throw new InvalidOperationException("ADO must be within ReadableADO.DataRecordExtension1 & ReadableADO.DataRecordExtension16");
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var data = await ReadADOAsync(ado);
            return new MagDataRecordExtension((MagAmplitudeProfileMode)data[2], data[3]);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO: {Ado}", ado);
            throw;
        }
    }

    /// <summary>
    /// Reads six consecutive little-endian 32-bit fields from a 24-byte block; for example 10 27 00
    /// 00 gives 10000 for the first. A top byte of 0x80 or more yields a negative int.
    /// </summary>
    public async Task<MagOperatingData> ADO90ReadOperatingData()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var ado90 = await ReadADOAsync(ReadableADO.OperatingData);

            int working_time = ado90[3] << 24;
            working_time |= ado90[2] << 16;
            working_time |= ado90[1] << 8;
            working_time |= ado90[0];

            int working_time_between_maintenance = ado90[7] << 24;
            working_time_between_maintenance |= ado90[6] << 16;
            working_time_between_maintenance |= ado90[5] << 8;
            working_time_between_maintenance |= ado90[4];

            int overload_counter = ado90[11] << 24;
            overload_counter |= ado90[10] << 16;
            overload_counter |= ado90[9] << 8;
            overload_counter |= ado90[8];

            int supply_voltage = ado90[15] << 24;
            supply_voltage |= ado90[14] << 16;
            supply_voltage |= ado90[13] << 8;
            supply_voltage |= ado90[12];

            int temperature = ado90[19] << 24;
            temperature |= ado90[18] << 16;
            temperature |= ado90[17] << 8;
            temperature |= ado90[16];

            int counter_68_degree_hours = ado90[23] << 24;
            counter_68_degree_hours |= ado90[22] << 16;
            counter_68_degree_hours |= ado90[21] << 8;
            counter_68_degree_hours |= ado90[20];

            return new MagOperatingData(working_time, working_time_between_maintenance, overload_counter, supply_voltage, temperature, counter_68_degree_hours);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO90");
            throw;
        }
    }
    /// <summary>
    /// Pairs bytes 1-2, 3-4, 5-6 and 7-8 with the lower index as the high byte, so byte 1 = 01 and
    /// byte 2 = 2C give 300. Byte 0 is not used.
    /// </summary>
    public async Task<MagAdvancedWeldingResults> ADO91ReadAdvancedWeldResults()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var ado91 = await ReadADOAsync(ReadableADO.AdvancedWeldingResults);
            return new MagAdvancedWeldingResults((ado91[1] << 8) | ado91[2],
                                                  (ado91[3] << 8) | ado91[4],
                                                  (ado91[5] << 8) | ado91[6],
                                                  (ado91[7] << 8) | ado91[8]);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO91");
            throw;
        }
    }
    public async Task<MagCompleteWeldingResult> ADO92ReadCompleteWeldingResultsAsync()
    {
        return await Task.Run(() =>
        {
            return ADO92ReadCompleteWeldingResults();
        });
    }
    /// <summary>
    /// Decodes one block holding a validity flag, the standard welding results and the advanced
    /// results. Unlike ADO11 it does not consult the UDP bit.
    /// </summary>
    public MagCompleteWeldingResult ADO92ReadCompleteWeldingResults()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Device is not connected");
        try
        {
            var ado = ReadADO(ReadableADO.CompleteWeldingResults);
            // An empty array is how ReadADO reports failure, so it becomes an exception here. A
            // short but non-empty block still fails further down with an index exception.
            if (ado.Length == 0)
                throw new InvalidOperationException("Could not retrieve complete welding results");

            bool isComplete = ado[0] == 1; //True if valid complete welding result data is within

            // Here the counter is a 32-bit little-endian value at bytes 4 to 7, and the type and
            // two single bytes come first. The ten words follow at bytes 8 to 29, low byte first.
            var weldingResults = new WeldingResults((ado[4] << 0) | (ado[5] << 8) | (ado[6] << 16) | (ado[7] << 24),
                                            (UltrasonicType)ado[1],
                                            ado[2],
                                            ado[3],
                                            (ado[8] << 0) | (ado[9] << 8),
                                            (ado[10] << 0) | (ado[11] << 8),
                                            (ado[12] << 0) | (ado[13] << 8),
                                            (MagEndOfWelding)((ado[14] << 0) | (ado[15] << 8)),
                                            (MagQualityLimit)((ado[16] << 0) | (ado[17] << 8)),
                                            (MagErrorType)((ado[18] << 0) | (ado[19] << 8)),
                                            (ado[20] << 0) | (ado[21] << 8),
                                            (ado[22] << 0) | (ado[23] << 8),
                                            (ado[24] << 0) | (ado[25] << 8),
                                            (ado[26] << 0) | (ado[27] << 8),
                                            (ado[28] << 0) | (ado[29] << 8));

            // The advanced results at bytes 30 to 37 are read low byte first, the opposite pairing
            // from ADO91ReadAdvancedWeldResults.
            var adv = new MagAdvancedWeldingResults((ado[30] << 0) | (ado[31] << 8),
                                      (ado[32] << 0) | (ado[33] << 8),
                                      (ado[34] << 0) | (ado[35] << 8),
                                      (ado[36] << 0) | (ado[37] << 8));

            return new MagCompleteWeldingResult(isComplete, weldingResults, adv);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO92");
            throw;
        }
    }
    /// <summary>
    /// Decodes the first 10 bytes of the T-&gt;O assembly: a status word via ToUshort, then four
    /// little-endian words for power, welding time, energy and frequency. Errors, including a short
    /// buffer, are logged and can leave Status partly updated.
    /// </summary>
    public void UpdateStatus(bool useExplicitMessage = false)
    {
        if (!IsConnected)
            return;
        try
        {
            var received = useExplicitMessage ? EEIPClient.AssemblyObject.getInstance(AssemblyTOInstance) : EEIPClient.T_O_IOData; //Get Explicit data (Assemby instance TO(100) & explicit message
            var CID = EEIPClient.ToUshort(received);

            // Status word bits: 9 is controller communication (clear means available), 8 UDP, 7 fault, 6
            // reject, 5 enable, 4 ready for next start, 3 ultrasound on, 0..2 ultrasonic type.
            Status.MagControllerCommunication = (CID & 0x200) == 0 ? MagControllerCommunication.Available : MagControllerCommunication.Unavailable;
            Status.UDP = (CID & 0x100) != 0;
            Status.FaultPending = (CID & 0x80) != 0;
            Status.Reject = (CID & 0x40) != 0;
            Status.Enable = (CID & 0x20) != 0;
            Status.ReadyNextUSON = (CID & 0x10) != 0;
            Status.UsonicsOn = (CID & 0x08) != 0;
            Status.UltrasonicType = (UltrasonicType)(CID & 0x07);
            // For example, bytes 2-3 = 2C 01 give PowerDelivered 300.
            Status.PowerDelivered = (received[3] << 8) | (received[2]);
            Status.WeldingTime = (received[5] << 8) | (received[4]);
            Status.Energy = (received[7] << 8) | (received[6]);
            Status.Frequency = (received[9] << 8) | (received[8]);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to update CID");
        }
    }
    /// <summary>
    /// COD1 layout: bit 7 fault acknowledge, bits from 1 the ultrasonic type, bit 0 set for off and
    /// clear for on. With type value 0: On gives 0x00, Off gives 0x01, and Off with ackFault gives
    /// 0x81.
    /// </summary>
    public void WriteCOD1(bool ackFault, CODUltrasonicType ustType, UltrasonicOnOff ustMode, int analogControlValue = 100, bool useImplicitWrite = true)
    {
        if (!IsConnected)
        {
            Serilog.Log.Error("Cannot write COD1-2. device is not connected");
            return;
        }

        try
        {
            byte cod = ackFault ? (byte)0x80 : (byte)0;
            cod |= (byte)((byte)ustType << 1);
            cod |= (byte)(ustMode == UltrasonicOnOff.On ? 0 : 1);

            // The explicit path is taken when the device runs in explicit mode or the caller asks
            // for it; it sends the four bytes at once as assembly data.
            if (MagConnectionMode == EthernetIPConnectionMode.Explicit || useImplicitWrite == false)
            {
                //Write Explicit messages
                EEIPClient.AssemblyObject.setInstance(AssemblyOTInstance, new byte[] { cod, 0, (byte)analogControlValue, 0 });
            }
            else
            {
                //Write Implicit messages
                EEIPClient.O_T_IOData[0] = cod; //COD1
                // Only the cyclic output buffer changes here; the open connection carries it to
                // the device, so the method returns before the device acts.
                EEIPClient.O_T_IOData[1] = 0;
                // Truncated to one byte, so 300 becomes 44.
                EEIPClient.O_T_IOData[2] = (byte)analogControlValue;
                EEIPClient.O_T_IOData[3] = 0;
            }
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "unable to write COD1-2 register");
        }
    }
    /// <summary>
    /// Same as WriteADO but off the calling thread. When disconnected it returns without writing or
    /// logging.
    /// </summary>
    public async Task WriteADOAsync(WriteableADO ado, byte[] data)
    {
        if (!IsConnected)
            return;

        try
        {
            await Task.Run(() =>
            {
                return EEIPClient.SetAttributeSingle(ClassID, (int)ado, AttributeID, data);
            });
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to write ADO:\"{ADO}\"", ado);
        }
    }
    /// <summary>
    /// Sends the whole byte block in a single SetAttributeSingle call. Exceptions are logged and
    /// not rethrown, so callers cannot tell success from failure.
    /// </summary>
    public void WriteADO(WriteableADO ado, byte[] data)
    {
        if (!IsConnected)
            return;

        try
        {
            EEIPClient.SetAttributeSingle(ClassID, (int)ado, AttributeID, data);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to write ADO:\"{ADO}\"", ado);
        }
    }
    public async Task<byte[]> ReadADOAsync(ReadableADO ado)
    {
        return await Task.Run(() =>
        {
            return ReadADO(ado);
        });
    }
    /// <summary>
    /// Does not check IsConnected and does not rethrow: any exception is logged and an empty array
    /// is returned, which callers detect by its length or by an index exception. On success the
    /// payload is logged as hex at debug level, e.g. "ADO WeldCounter: 0A00".
    /// </summary>
    public byte[] ReadADO(ReadableADO ado)
    {
        byte[] buffer = Array.Empty<byte>();
        try
        {
            buffer = EEIPClient.GetAttributeSingle(ClassID, (int)ado, AttributeID);
            var sb = new StringBuilder();
            sb.Append("ADO ").Append(ado).Append(": ");
            foreach (var b in buffer)
                sb.AppendFormat("{0:X2}", b);

            Serilog.Log.Debug("{Sb}", sb.ToString());
        }
        catch (IOException ioe)
        {
            Serilog.Log.Error(ioe, "IO Error, Unable to read ADO:\"{ADO}\"", ado);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to read ADO:\"{ADO}\"", ado);
        }
        return buffer;
    }

    public override HardwareDeviceType DeviceType => HardwareDeviceType.MagGenerator;

    /// <summary>
    /// Debug helper that reads an assembly instance explicitly and logs it as space-separated hex
    /// bytes.
    /// </summary>
    private void PrintDataInstance(int instance)
    {
        var data = EEIPClient.AssemblyObject.getInstance(instance);
        var sb = new StringBuilder();
        sb.Append("Instance [").Append(instance).Append("] data: ");
        foreach (var b in data)
            sb.Append(b.ToString("X2")).Append(' ');
        Serilog.Log.Debug("{Sb}", sb.ToString());
    }
    /// <summary>
    /// Runs in both modes after RegisterSession and before ForwardOpen, because the two Detect
    /// calls ask the device for the assembly sizes. O-&gt;T uses a 32-bit header and T-&gt;O is
    /// modeless.
    /// </summary>
    private void SetupImplicitConnectionData()
    {
        EEIPClient.O_T_InstanceID = AssemblyOTInstance;
        EEIPClient.O_T_RealTimeFormat = RealTimeFormat.Header32Bit;
        EEIPClient.O_T_OwnerRedundant = false;
        EEIPClient.O_T_Priority = Priority.Scheduled;
        EEIPClient.O_T_VariableLength = false;
        EEIPClient.O_T_ConnectionType = ConnectionType.Point_to_Point;
        EEIPClient.RequestedPacketRate_O_T = PacketRate;
        EEIPClient.O_T_Length = EEIPClient.Detect_O_T_Length();
        EEIPClient.OriginatorUDPPort = UdpPortOverride;

        EEIPClient.T_O_InstanceID = AssemblyTOInstance;
        EEIPClient.T_O_RealTimeFormat = RealTimeFormat.Modeless;
        EEIPClient.T_O_OwnerRedundant = true;
        EEIPClient.T_O_Priority = Priority.Scheduled;
        EEIPClient.T_O_VariableLength = false;
        EEIPClient.T_O_ConnectionType = ConnectionType.Point_to_Point;
        EEIPClient.RequestedPacketRate_T_O = PacketRate;
        EEIPClient.T_O_Length = EEIPClient.Detect_T_O_Length();
        EEIPClient.TargetUDPPort = UdpPortOverride;
    }

    /// <summary>
    /// Builds a little-endian 32-bit value from bytes 2 to 5 and ignores bytes 0 and 1. For
    /// example, 00 00 01 00 02 00 gives 0x00020001.
    /// </summary>
    internal static int GetSoftwareVersion(byte[] array) => (array[5] << 24) | (array[4] << 16) | (array[3] << 8) | array[2];
}
