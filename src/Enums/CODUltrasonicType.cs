/*
 * Three ultrasonic kinds with explicit int values 0, 1 and 2, so casts to and from int stay
 * stable.
 */
namespace PrinoLia.Enums;

public enum CODUltrasonicType : int
{
    Standard = 0,
    CalibrationPulse = 1,
    ProcessScanFrequency = 2, 
}
