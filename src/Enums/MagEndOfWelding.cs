/*
 * Reasons a weld ended, as int codes grouped by range: 1–5 off or target reached, 11–14 limits
 * exceeded, 21–23 switched off, 30–33 faults, 51–54 overload warnings. No member is 0, so
 * default(MagEndOfWelding) is unnamed.
 */
namespace PrinoLia.Enums;

public enum MagEndOfWelding : int
{
    UltrasonicOFF = 1,
    ReachedTimeTarget = 2,
    ReachedEnergyTarget = 3,
    ReachedPowerMaxTarget = 4,
    ReachedLoadIncreaseTarget = 5,
    UpperTimeLimitExceeded = 11,
    UpperEnergyLimitExceeded = 12,
    PowerLimitExceeded = 13,
    UpperLowerFrequencyExceeded = 14,
    MaxUltrasonicTimeReached = 21,
    InputOSONSwitchedOff = 22,
    EnableSwitchedOff = 23,
    OverloadDetected = 30,
    GeneralFault = 31,
    ConstantSystemLoad = 32,
    Frequency = 33,
    OverloadWarningIOut = 51,
    OverloadWarningUOout = 52,
    OverloadWarningUOutSoftware = 53,
    OVerloadWarningOutputStage = 54,
}
