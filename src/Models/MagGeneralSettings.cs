/*
 * Holds the general weld settings: calibration pulse, analog input mode, welding mode, writable
 * data record, a net-energy flag and four integer limits. The full constructor and the
 * parameterless one give the same numeric defaults (800, 100, 10000, 200). The parameterless one
 * also picks Short, Amplitude, ConstantEnergy and DataRecord1 for the enums.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrinoLia.Enums;

namespace PrinoLia.Models
{
    public class MagGeneralSettings
    {
        /// <summary>
        /// StringEnumConverter makes Newtonsoft write and read these four enums by member name
        /// rather than by number, so renaming a member changes the JSON and breaks reading older
        /// files.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MagCalibrationPulse CalibrationPulse { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public MagSettingsAnalogInputMode AnalogInputMode { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public MagWeldingMode WeldingMode { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public WriteableADO WriteableADO { get; set; }

        public bool NetEnergyCalculation { get; set; }

        public int WeldingValue { get; set; }

        public int Amplitude { get; set; }

        public int MaximumUSTime { get; set; }

        public int MaxPowerLoss { get; set; }

        /// <summary>
        /// WeldingValue defaults to 800 here, as in the parameterless constructor.
        /// </summary>
        public MagGeneralSettings(WriteableADO WriteableADO, MagCalibrationPulse CalibrationPulse, bool NetEnergyCalculation, MagSettingsAnalogInputMode AnalogInputMode, MagWeldingMode WeldingMode, int WeldingValue = 800, int Amplitude = 100, int MaximumUSTime = 10000, int MaxPowerLoss = 200)
        {
            this.CalibrationPulse = CalibrationPulse;
            this.NetEnergyCalculation = NetEnergyCalculation;
            this.AnalogInputMode = AnalogInputMode;
            this.WeldingMode = WeldingMode;
            this.WeldingValue = WeldingValue;
            this.Amplitude = Amplitude;
            this.MaximumUSTime = MaximumUSTime;
            this.MaxPowerLoss = MaxPowerLoss;
            this.WriteableADO = WriteableADO;
        }

        /// <summary>
        /// Newtonsoft uses this public parameterless constructor when deserializing, so any
        /// property missing from the JSON keeps the default set here.
        /// </summary>
        public MagGeneralSettings()
        {
            CalibrationPulse = MagCalibrationPulse.Short;
            AnalogInputMode = MagSettingsAnalogInputMode.Amplitude;
            WeldingMode = MagWeldingMode.ConstantEnergy;
            WriteableADO = WriteableADO.DataRecord1;
            NetEnergyCalculation = false;
            WeldingValue = 800;
            Amplitude = 100;
            MaximumUSTime = 10000;
            MaxPowerLoss = 200;
        }
    }
}
