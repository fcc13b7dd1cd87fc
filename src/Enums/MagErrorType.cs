/*
 * Fault codes as int values; None is 0, so default(MagErrorType) means no fault. Codes are sparse
 * and grouped by range, and an int that is not listed casts to an unnamed value, so check
 * Enum.IsDefined before relying on a name.
 */
namespace PrinoLia.Enums;

public enum MagErrorType : int
{
    None = 0,
    SupplyVoltageLow = 1,
    ImpermissibleUSType = 2,
    EnableDeactivatedDuringWeld = 3,
    UnexpectedDeactivationOfUSON = 4,
    MaxUltrasonicTimeExceeded = 5,
    IdlingLossesTooHigh = 6,
    IOFault = 7,
    StartInputFault = 8,
    SystemOverload = 9,
    /// <summary>
    /// Codes 17–19 hold the watchdog, restart and power amplifier faults.
    /// </summary>
    Watchdog = 17,
    SynRestart = 18,
    PowerAmplifierFault = 19,
    /// <summary>
    /// 33–34 cover temperature and frequency; 41–49 cover output stage voltage, current and
    /// overload faults.
    /// </summary>
    Temperature = 33,
    Frequency = 34,
    UOutHardware = 41,
    IOutHardware = 42,
    UOutSoftware = 43,
    IPre = 44,
    IFull = 45,
    IRet = 46,
    OutputStageOverload = 47,
    ExternalSupplyEnergyRecovery = 48,
    OvervoltageInOutputStage = 49,
    /// <summary>
    /// 64–66 are timeout faults and a power stage that can't be switched.
    /// </summary>
    MPUTimeout = 64,
    ControlMPUTimeout = 65,
    PowerStageCantBeSwitched = 66,
    /// <summary>
    /// 129–140 cover hardware detection, software compatibility and measurement offset faults.
    /// </summary>
    UnknownHardware = 129,
    DifferentHWVersionsOutputStage = 130,
    IncorrectSWOutputStage = 131,
    ControllerSWNotCompatible = 132,
    PowerStageTypeInvalid = 133,
    VoltageMeasureOffsetFault = 134,
    CurrentMeasureOffsetFault = 135,
    PowerMeasureOffsetFault = 136,
    AutomaticOutputStageDetection = 137,
    BusInterfaceSWTooOld = 138,
    Internal = 139,
    BusSWDoesNotFit = 140,
    ControllerDoesNotRespond = 159,
    /// <summary>
    /// Output stage n maps to 159 + n, e.g. stage 1 is 160 and stage 16 is 175.
    /// </summary>
    OutputStage1DoesNotRespond = 160,
    OutputStage2DoesNotRespond = 161,
    OutputStage3DoesNotRespond = 162,
    OutputStage4DoesNotRespond = 163,
    OutputStage5DoesNotRespond = 164,
    OutputStage6DoesNotRespond = 165,
    OutputStage7DoesNotRespond = 166,
    OutputStage8DoesNotRespond = 167,
    OutputStage9DoesNotRespond = 168,
    OutputStage10DoesNotRespond = 169,
    OutputStage11DoesNotRespond = 170,
    OutputStage12DoesNotRespond = 171,
    OutputStage13DoesNotRespond = 172,
    OutputStage14DoesNotRespond = 173,
    OutputStage15DoesNotRespond = 174,
    OutputStage16DoesNotRespond = 175,
    /// <summary>
    /// 240–249 hold unusable settings and software errors.
    /// </summary>
    SettingsAreNotUsable = 240,
    FactorySettingsUnusable = 241,
    SoftwareErrorType1 = 248,
    SoftwareErrorType2 = 249,

}
