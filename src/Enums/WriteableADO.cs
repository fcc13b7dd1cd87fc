/*
 * Numbers of the writable ADO blocks, with int as the default underlying type. Values are sparse:
 * 6, 14 and 15, reserved 17 and 18, then data records and frequency sets.
 */
namespace PrinoLia.Enums
{
    public enum WriteableADO
    {
        DefaultDataRecordAndFrequency=6, 
        BusInterfaceSettings=14, 
        GeneratorSystemSettings=15, 
        Reserved1=17, 
        Reserved2=18, 
        /// <summary>
        /// Data record n is 18 + n, e.g. DataRecord1 = 19 and DataRecord16 = 34.
        /// </summary>
        DataRecord1=19, 
        DataRecord2=20, 
        DataRecord3=21, 
        DataRecord4=22, 
        DataRecord5=23, 
        DataRecord6=24, 
        DataRecord7=25, 
        DataRecord8=26, 
        DataRecord9=27, 
        DataRecord10=28, 
        DataRecord11=29, 
        DataRecord12=30, 
        DataRecord13=31, 
        DataRecord14=32, 
        DataRecord15=33, 
        DataRecord16=34,
        /// <summary>
        /// Frequency set n is 35 + n, so no member has 35 and FrequencySet16 = 51.
        /// </summary>
        FrequencySet1=36, 
        FrequencySet2=37, 
        FrequencySet3=38, 
        FrequencySet4=39, 
        FrequencySet5=40, 
        FrequencySet6=41,
        FrequencySet7=42, 
        FrequencySet8=43, 
        FrequencySet9=44, 
        FrequencySet10=45, 
        FrequencySet11=46, 
        FrequencySet12=47, 
        FrequencySet13=48, 
        FrequencySet14=49, 
        FrequencySet15=50, 
        FrequencySet16=51, 

    }
}
