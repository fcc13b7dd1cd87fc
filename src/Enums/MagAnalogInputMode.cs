/*
 * Analog input modes with explicit values; 1 is skipped, so casting 1 yields an unnamed member.
 */
namespace PrinoLia.Enums;

public enum MagAnalogInputMode : int
{
    Default = 0,
    MeasuringInput = 2,
    MeasuringInputInverted = 3,
}
