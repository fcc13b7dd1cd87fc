/*
 * Immutable record of integer type codes, power ratings and frequency limits.
 */
namespace PrinoLia.Models
{
    /// <summary>
    /// Both scale values default to 1 when omitted; equality compares all ten values.
    /// </summary>
    public record MagTypeDescription(int PowerType, int FunctionType, int ApplicationType, int NominalPower, int PeakPower,
    int NominalFrequency, int MinFrequency, int MaxFrequency, int FrequencyScale = 1, int EnergyScale = 1); 
}
