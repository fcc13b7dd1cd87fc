/*
 * Key lock levels; NoAmplitudeNoTestNoFault has no explicit value, so it takes the next int, 3.
 */
namespace PrinoLia.Enums;

public enum MagKeyLockMode : int
{
    NoButtonsLocked = 0,
    NoAmplitudeChanges = 1,
    NoAmplitudeAndNoScan = 2,
    NoAmplitudeNoTestNoFault
}
