/*
 * Holds one set of generator settings: general, frequency and behavior settings plus two indices,
 * all set by the constructor so no member starts null.
 */
using IDEA.CommonModels;
using System.Collections.Generic;

namespace PrinoLia.Models;

public class MagSettings
{
    public List<MagGeneralSettings> GeneralSettings { get; set; }

    public MagFrequencySettings FrequencySettings { get; set; }

    public MagBehavior Behavior { get; set; }

    public int DataRecordIndex { get; set; }

    public int FrequencySetIndex { get; set; }

    public MagSettings()
    {
        GeneralSettings = new List<MagGeneralSettings>();
        FrequencySettings = new MagFrequencySettings();
        Behavior = new MagBehavior();
        // Both indices start at 1, not 0, so a fresh instance reports 1 for each.
        DataRecordIndex = 1;
        FrequencySetIndex = 1;
    }
}
