/*
 * What the analog input in settings sets: amplitude (0) or the set welding time (1).
 */
namespace PrinoLia.Enums;

public enum MagSettingsAnalogInputMode : int
{
    Amplitude = 0,
    SetWeldingTime = 1,
}
