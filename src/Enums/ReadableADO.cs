namespace PrinoLia.Enums;

/// <summary>
/// Each value is the ADO number, the instance that MagGenerator reads.
/// </summary>
public enum ReadableADO
{
    CurrentDataRecordAndFrequency = 5,
    WeldCounter = 16,
    WeldingProcess = 17,
    /// <summary>
    /// ADO 18-22 are read as one block from instance 18.
    /// </summary>
    WeldingResults = 18,
    MagFault = 57,
    MagTypeDescription = 60,
    MagNominalValues = 61,
    BusInterfaceHardwareSN = 62,
    BusInterfaceVersion = 63,
    BusInterfaceObjectVersion = 64,
    MagHardwareId = 65,
    MagVersionP = 66,
    MagVersionR = 67,
    MagVersionB = 68,
    MagObjectVersion = 69,
    MagGallenixSN = 70,
    BusAdaperInformation1 = 71,
    BusAdaperInformation2 = 72,
    /// <summary>
    /// DataRecordExtension N is 72 + N, e.g. DataRecordExtension16 is 88.
    /// </summary>
    DataRecordExtension1 = 73,
    DataRecordExtension2 = 74,
    DataRecordExtension3 = 75,
    DataRecordExtension4 = 76,
    DataRecordExtension5 = 77,
    DataRecordExtension6 = 78,
    DataRecordExtension7 = 79,
    DataRecordExtension8 = 80,
    DataRecordExtension9 = 81,
    DataRecordExtension10 = 82,
    DataRecordExtension11 = 83,
    DataRecordExtension12 = 84,
    DataRecordExtension13 = 85,
    DataRecordExtension14 = 86,
    DataRecordExtension15 = 87,
    DataRecordExtension16 = 88,
    OperatingData = 90,
    AdvancedWeldingResults = 91,
    CompleteWeldingResults = 92,
}
