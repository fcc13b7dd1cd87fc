/*
 * Carries one weld's outcome as an immutable positional record of integers and enum codes, whose
 * value equality compares every field.
 */
using IDEA.MVVM;
using Newtonsoft.Json;
using Serilog.Events;
using PrinoLia.Enums;

namespace PrinoLia.Models
{
    /// <summary>
    /// Parameter order fixes constructor and deconstruction order, so reordering breaks positional
    /// callers.
    /// </summary>
    public record WeldingResults(int Counters, UltrasonicType WeldType, int DataSet,
                        int FrequencySet, int WeldingTime, int Energy, int PowerLoss,
                        MagEndOfWelding EndOfWelding, MagQualityLimit Reject,
                        MagErrorType WeldingFaultCode, int MaxPower,
                        int MinFreq, int MaxFreq, int
                        MinAmplitudeDefault, int MaxAmplitudeDefault);
}
