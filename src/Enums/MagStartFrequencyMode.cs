/*
 * Start frequency modes with sparse values 2, 5, 6 and 7; no member is 0, so default is unnamed.
 */
namespace PrinoLia.Enums;

public enum MagStartFrequencyMode : int
{
    Nominal = 2,
    Calibration = 5,
    Scan = 6,
    LastStart = 7
}
