using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SympholightCore.Workflow.Blocks.Modbus.Model
{
    /// <summary>
    /// Saves the configuration for a device block output
    /// </summary>
    [Serializable]
    public class ModbusDeviceBlockValueSetup : INotifyPropertyChanged
    {
        private bool _isInputActive;
        private bool _isOutputActive;
        private int _readRefreshInterval;
        private bool _useScaledValue;

        /// <summary>
        /// Old constructor, preserved because it is used for the deserialization of old profiles
        /// </summary>
        public ModbusDeviceBlockValueSetup()
        {
            IsInputActive = false;
            IsOutputActive = false;
            IsInputAvailable = false;
            IsOutputAvailable = false;
            Identifier = string.Empty;
            // Input values are probably slow in their changes, but output values in immediate response to changes in input values in a workflow
            ReadRefreshInterval = 180;
            // Assigned to the field, so no notification is raised. At this point no handler can be
            // attached yet anyway.
            _useScaledValue = false;
        }

        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="identifier">A generic identifier like "Voltage"</param>
        /// <param name="unit">the Symphonie unit string representation of the value without a following scaled unit</param>
        /// <param name="scaledUnit">the Symphonie unit string representation of the value without a preceding unit</param>
        /// <param name="isInputActive">is it active or inactive in inputs</param>
        /// <param name="isOutputActive">is it active or inactive in output</param>
        /// <param name="isInputAvailable">Could it always have values</param>
        /// <param name="isOutputAvailable">shall it show values in the UI</param>
        /// <param name="readRefreshInterval">Interval of reading a value from the device</param>
        /// <param name="useScaledValue">use the scaled value or raw</param>
        public ModbusDeviceBlockValueSetup(string identifier, string unit, string scaledUnit, bool isInputActive, bool isOutputActive, bool isInputAvailable, bool isOutputAvailable, int readRefreshInterval, bool useScaledValue)
        {
            IsInputActive = isInputActive;
            IsOutputActive = isOutputActive;
            IsInputAvailable = isInputAvailable;
            IsOutputAvailable = isOutputAvailable;
            // Stored as given, including null. Unlike the other constructors, nothing replaces
            // null with an empty string.
            Identifier = identifier;
            // Goes through the setter, so the stored value is the clamped one, not always the
            // argument.
            ReadRefreshInterval = readRefreshInterval;
            UseScaledValue = useScaledValue;
        }
        
        /// <summary>
        /// the copy constructor
        /// </summary>
        /// <param name="modbusDeviceBlockValueSetup"></param>
        public ModbusDeviceBlockValueSetup(ModbusDeviceBlockValueSetup modbusDeviceBlockValueSetup)
        {
            // Throws NullReferenceException if the source is null. Only values are copied, so
            // PropertyChanged handlers on the source are not carried over to the new instance.
            Identifier = modbusDeviceBlockValueSetup.Identifier;
            IsInputActive = modbusDeviceBlockValueSetup.IsInputActive;
            IsOutputActive = modbusDeviceBlockValueSetup.IsOutputActive;
            IsInputAvailable = modbusDeviceBlockValueSetup.IsInputAvailable;
            IsOutputAvailable = modbusDeviceBlockValueSetup.IsOutputAvailable;
            ReadRefreshInterval = modbusDeviceBlockValueSetup.ReadRefreshInterval;
            UseScaledValue = modbusDeviceBlockValueSetup.UseScaledValue;
        }

        /// <summary>
        /// shall use the scaled value or the raw one, only used for input
        /// </summary>
        [XmlAttribute("UseScaledValue")]
        public bool UseScaledValue
        {
            get { return _useScaledValue; }
            set
            {
                // Returning early on an unchanged value keeps bound views from receiving redundant
                // notifications and from looping when they write the value back.
                if (_useScaledValue == value) return;
                
                _useScaledValue = value;
                OnPropertyChanged("UseScaledValue");
            }
        }

        /// <summary>
        /// is it active or inactive in inputs
        /// </summary>
        [XmlAttribute("IsInputActive")]
        public bool IsInputActive
        {
            get { return _isInputActive; }
            set
            {
                if (_isInputActive == value) return;
                
                _isInputActive = value;
                OnPropertyChanged("IsInputActive");
            }
        }

        /// <summary>
        /// is it active or inactive in output
        /// </summary>
        [XmlAttribute("IsOutputActive")]
        public bool IsOutputActive
        {
            get { return _isOutputActive; }
            set
            {
                if (_isOutputActive == value) return;
                
                _isOutputActive = value;
                OnPropertyChanged("IsOutputActive");
            }
        }

        /// <summary>
        /// read interval for refreshing device values, only used for input
        /// </summary>
        [XmlIgnore]
        public int ReadRefreshInterval
        {
            get { return _readRefreshInterval; }
            set
            {
                // Negative intervals become 0 and 1 to 4 become 5, while 0 and anything from 5 up
                // stay as given. For example, -3 gives 0, 2 gives 5 and 7 stays 7.
                if (value < 0) value = 0;
                else if (value > 0 && value < 5) value = 5;
                
                // The comparison runs after clamping, so setting 2 when the value is already 5
                // raises no change notification.
                if (_readRefreshInterval == value) return;
                
                _readRefreshInterval = value;
                OnPropertyChanged("ReadRefreshInterval");
            }
        }

        /// <summary>
        /// Could it always have values
        /// </summary>
        [XmlAttribute("IsInputAvailable")]
        public bool IsInputAvailable { get; set; }

        /// <summary>
        /// shall it show values in the UI
        /// </summary>
        [XmlAttribute("IsOutputAvailable")]
        public bool IsOutputAvailable { get; set; }

        /// <summary>
        /// A generic identifier like "Voltage"
        /// </summary>
        [XmlAttribute("Identifier")]
        public string Identifier { get; set; }

        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// OnPropertyChanged is used for data binding
        /// </summary>
        /// <param name="propertyName">The propterty name</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached. The delegate is read once, so a handler
            // removed during the call does not cause a null dereference.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
