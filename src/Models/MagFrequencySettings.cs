/*
 * Holds the start-frequency settings: a mode, an amplitude-increase ramp, a frequency-regulation
 * ramp and a stop-frequency value. Both constructors default the ramps to Medium and the stop
 * value to 50, and only the parameterless one also fixes the mode, to Nominal.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrinoLia.Enums;

namespace PrinoLia.Models
{
    public class MagFrequencySettings
    {
        /// <summary>
        /// With no StringEnumConverter attribute here, Newtonsoft writes this enum as its number,
        /// unlike the enums in MagGeneralSettings.
        /// </summary>
        public MagStartFrequencyMode FrequencyMode { get; set; }

        public MagRamp AmplitudeIncreaseRamp { get; set; }

        public MagRamp FrequencyRegulation { get; set; }

        public int StopFrequencySet { get; set; }

        public MagFrequencySettings(MagStartFrequencyMode FrequencyMode, MagRamp AmplitudeIncreaseRamp = MagRamp.Medium, MagRamp FrequencyRegulation = MagRamp.Medium, int StopFrequencySet = 50)
        {
            this.FrequencyMode = FrequencyMode;
            this.AmplitudeIncreaseRamp = AmplitudeIncreaseRamp;
            this.FrequencyRegulation = FrequencyRegulation;
            this.StopFrequencySet = StopFrequencySet;
        }

        public MagFrequencySettings()
        {
            FrequencyMode = MagStartFrequencyMode.Nominal;
            AmplitudeIncreaseRamp = MagRamp.Medium;
            FrequencyRegulation = MagRamp.Medium;
            StopFrequencySet = 50;
        }
    }
}
