/*
 * Amplitude profile choices: none, or a changeover by time or by energy, stored as ints 0 to 2.
 */
namespace PrinoLia.Enums;

public enum MagAmplitudeProfileMode : int
{
    NoProfile = 0,
    TimeChangeover = 1,
    EnergyChangeover = 2
}
