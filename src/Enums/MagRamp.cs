/*
 * Ramp speeds whose ints are Medium 0, Fast 1, Slow 2, UltraFast 3, not in speed order, so don't
 * compare numerically.
 */
namespace PrinoLia.Enums;

public enum MagRamp : int
{
    Medium = 0,
    Fast = 1,
    Slow = 2,
    UltraFast = 3
}
