using PrinoLia.Enums;

namespace PrinoLia.Models
{
    /// <summary>
    /// Behaviour flags written to the generator by ADO15SetBehavior.
    /// </summary>
    public class MagBehavior
    {
        /// <summary>
        /// True = Then only one weld datas will be transmitted cyclic but not all the weld data.
        /// False = Then all welding data is transmitted cyclic and as well all events.
        /// </summary>
        public bool IsContinous { get; set; }

        /// <summary>
        /// Defines, which ultrasonic trigger buttons shall be locked for Key Lock
        /// </summary>
        public MagKeyLockMode KeyLockMode { get; set; }

        /// <summary>
        /// Defines, the behavior of the analog inputs / outputs.
        /// </summary>
        public MagAnalogInputMode AnalogInputMode { get; set; }

        /// <summary>
        /// Write weld results to .csv files on CF Card
        /// </summary>
        public bool CSVExport { get; set; }

        /// <summary>
        /// The ultrasonic can begin to run, if it is turned on by ethernet bus or (False) per CODON1
        /// </summary>
        public bool USTOnByBus { get; set; }

        /// <summary>
        /// Ultrasonic type (standard or precise) will be set by bus or (False) by ADO15 only
        /// </summary>
        public bool USTypeByBus { get; set; }
        /// <summary>
        /// Data sets (Indexes from 0 - 31) will be set by bus or (False) by ADO15 only
        /// </summary>
        public bool DataSetByBus { get; set; }

        /// <summary>
        /// Analog control will set by bus or (False) ADO15 only
        /// </summary>
        public bool AnalogControlByBus { get; set; }

        /// <summary>
        ///Show a frequency error message, if there is no frequency found during
        ///booster search. 
        /// </summary>
        public bool DisableFrequencyError { get; set; }

        /// <summary>
        ///During precise ultasonics at the end of the weld (stop distance) there ist no overload message any longer when this flag is set. 
        /// </summary>
        public bool DisableOverloadAtEnd { get; set; }

        /// <param name="IsContinous">True = Then only one weld datas will be transmitted cyclic but not all the weld data.
        /// False = Then all welding data is transmitted cyclic and as well all events.</param>
        /// <param name="KeyLockMode">Defines, which ultrasonic trigger buttons shall be locked for Key Lock</param>
        /// <param name="AnalogInputMode">Defines, the behavior of the analog inputs / outputs.</param>
        /// <param name="CSVExport">Write weld results to .csv files on CF Card</param>
        /// <param name="USTOnByBus">The ultrasonic can begin to run, if it is turned on by ethernet bus or (False) per CODON1</param>
        /// <param name="USTypeByBus">Ultrasonic type (standard or precise) will be set by bus or (False) by ADO15 only</param>
        /// <param name="DataSetByBus">Data sets will be set by bus or (False) by ADO15 only /// </param>
        /// <param name="AnalogControlByBus">Analog control will set by bus or (False) ADO15 only</param>
        /// <param name="DisableFrequencyError">Show a frequency error message, if there is no frequency found during
        ///booster search. 
        /// </param>
        /// <param name="DisableOverloadAtEnd">During precise ultasonics at the end of the weld (stop distance) there ist no overload message any longer when this flag is set. </param>
        public MagBehavior(bool IsContinous, MagKeyLockMode KeyLockMode, MagAnalogInputMode AnalogInputMode, bool CSVExport, bool USTOnByBus, bool USTypeByBus, bool DataSetByBus, bool AnalogControlByBus, bool DisableFrequencyError, bool DisableOverloadAtEnd)
        {
            // The parameters share the property names, so this. is needed; without it each value
            // would be assigned to the parameter itself.
            this.IsContinous = IsContinous;
            this.KeyLockMode = KeyLockMode;
            this.AnalogInputMode = AnalogInputMode;
            this.CSVExport = CSVExport;
            this.USTOnByBus = USTOnByBus;
            this.USTypeByBus = USTypeByBus;
            this.DataSetByBus = DataSetByBus;
            this.AnalogControlByBus = AnalogControlByBus;
            this.DisableFrequencyError = DisableFrequencyError;
            this.DisableOverloadAtEnd = DisableOverloadAtEnd;
        }

        /// <summary>
        /// When Newtonsoft builds this type from JSON, it uses this public parameterless
        /// constructor, so keys missing from the JSON keep these values.
        /// </summary>
        public MagBehavior()
        {
            this.IsContinous = false;
            this.KeyLockMode = MagKeyLockMode.NoButtonsLocked;
            this.AnalogInputMode = MagAnalogInputMode.Default;
            // By default results go to CSV and all weld data is sent, not only one record.
            this.CSVExport = true;
            // Start, ultrasonic type, data set and analog control all come from the ethernet bus
            // by default, rather than only from ADO15 or CODON1.
            this.USTOnByBus = true;
            this.USTypeByBus = true;
            this.DataSetByBus = true;
            this.AnalogControlByBus = true;
            this.DisableFrequencyError = false;
            this.DisableOverloadAtEnd = false;

        }
    }
}
