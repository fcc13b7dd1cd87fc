namespace PrinoLia.Enums;

/// <summary>
/// The weld type in status bits 0..2 and in the weld results.
/// </summary>
public enum UltrasonicType : int
{
    Standard = 0,
    Precise = 1,
}
