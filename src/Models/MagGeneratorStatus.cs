/*
 * Holds one snapshot of a generator's state for binding: the communication state, status flags,
 * ultrasonic type and integer readings for power, welding time, energy and frequency. Each
 * property is a public getter over a private field. Its setter passes that field by reference to
 * the inherited SetProperty instead of assigning it directly. Nothing in the class reads or
 * combines the values; it only stores what callers assign.
 */
using IDEA.MVVM;
using PrinoLia.Enums;

namespace PrinoLia.Models
{
    public class MagGeneratorStatus : BindableBase
    {
        #region Properties

        /// <summary>
        /// Change these values through the properties, not the backing fields, so each write goes
        /// through SetProperty; assigning a field directly skips it.
        /// </summary>
        private MagControllerCommunication _magControllerCommunication;
        public MagControllerCommunication MagControllerCommunication
        {
            get { return _magControllerCommunication; }
            set { SetProperty(ref _magControllerCommunication, value); }
        }

        private bool _udp;
        public bool UDP
        {
            get { return _udp; }
            set { SetProperty(ref _udp, value); }
        }

        private bool _faultPending;
        public bool FaultPending
        {
            get { return _faultPending; }
            set { SetProperty(ref _faultPending, value); }
        }

        private bool _reject;
        public bool Reject
        {
            get { return _reject; }
            set { SetProperty(ref _reject, value); }
        }

        private bool _enable;
        public bool Enable
        {
            get { return _enable; }
            set { SetProperty(ref _enable, value); }
        }

        private bool _readyNextUSON;
        public bool ReadyNextUSON
        {
            get { return _readyNextUSON; }
            set { SetProperty(ref _readyNextUSON, value); }
        }

        private bool _usonicsOn;
        public bool UsonicsOn
        {
            get { return _usonicsOn; }
            set { SetProperty(ref _usonicsOn, value); }
        }

        private UltrasonicType _ultrasonicType;
        public UltrasonicType UltrasonicType
        {
            get { return _ultrasonicType; }
            set { SetProperty(ref _ultrasonicType, value); }
        }

        /// <summary>
        /// No units or ranges are enforced for the integer readings; any int given is stored as is.
        /// </summary>
        private int _powerDelivered;
        public int PowerDelivered
        {
            get { return _powerDelivered; }
            set { SetProperty(ref _powerDelivered, value); }
        }

        private int _weldingTime;
        public int WeldingTime
        {
            get { return _weldingTime; }
            set { SetProperty(ref _weldingTime, value); }
        }

        private int _energy;
        public int Energy
        {
            get { return _energy; }
            set { SetProperty(ref _energy, value); }
        }

        private int _frequency;
        public int Frequency
        {
            get { return _frequency; }
            set { SetProperty(ref _frequency, value); }
        }
        #endregion

        /// <summary>
        /// Leaves every field at its type default: false for the flags, 0 for the integers and the
        /// zero value for the enums.
        /// </summary>
        public MagGeneratorStatus() : base()
        {
        }
    }
}
