/*
 * Declares immutable positional records that group integer, string and enum values, each getting
 * init-only properties and value-based equality from its constructor parameters.
 */
using PrinoLia.Enums;
namespace PrinoLia.Models;
public record MagAdvancedWeldingResults(int StartFrequency, int StopFrequency, int AnalogInputStart, int AnalogInputEnd)
{
    
}
public record MagBusAdapterInformation(int SoftwareVer, string SerialNumber)
{
    
}

public record MagBusInterfaceVersion(
    int HardwareID,
    int HardwareVersion,
    int SoftwareType,
    int SoftwareVersion,
    int ObjectMainVersion);
/// <summary>
/// The amplitude profile mode type resolves through the PrinoLia.Enums import.
/// </summary>
public record MagDataRecordExtension(MagAmplitudeProfileMode AmplitudeProfileMode, int SwitchingThreshold1)
{
    
}
