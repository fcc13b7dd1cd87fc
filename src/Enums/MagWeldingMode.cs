/*
 * Welding modes 0–4: external, or a constant time, constant energy, set power or load increase
 * target.
 */
namespace PrinoLia.Enums;

public enum MagWeldingMode : int
{
    External = 0,
    ConstantTime = 1,
    ConstantEnergy = 2,
    SetPower = 3,
    LoadIncrease = 4,
}
