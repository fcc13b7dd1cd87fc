/*
 * Calibration pulse choices External, Short and Long, fixed as ints 0, 1 and 2.
 */
namespace PrinoLia.Enums;

public enum MagCalibrationPulse : int
{
    External = 0,
    Short = 1,
    Long = 2,
}
