/*
 * Ultrasonic state where On is 0 and Off is 1, so default(UltrasonicOnOff) is On.
 */
namespace PrinoLia.Enums;

public enum UltrasonicOnOff : int
{
    On = 0,
    Off = 1
}
