/*
 * Quality limit violations as bit flags, one power of two per limit, so several combine with
 * bitwise OR, e.g. LowerTimeLimit | UpperPowerLimit = 1 | 32 = 33.
 */
using System;

namespace PrinoLia.Enums;

[Flags]
public enum MagQualityLimit : int
{
    None = 0,
    LowerTimeLimit = 1,
    LowerPowerLimit = 2,
    LowerEnergyLimit = 4,
    LowerFrequencyLimit = 8,
    UpperTimeLimit = 16,
    UpperPowerLimit = 32,
    UpperEnergyLimit = 64,
    UpperFrequencyLimit = 128,
    IdlingLossesTooHigh = 256,
    VariousTerminationsOfWeldingCycle = 512
}
