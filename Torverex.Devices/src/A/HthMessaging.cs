/*
 * Holds one command object and several event-argument classes for ports and devices.
 * PortContextCommand keeps a JCY and an NTY, both given to its constructor. Its Execute calls K()
 * on the NTY's Context and does not touch the JCY. The event-argument classes each wrap one NTY or
 * MTY and expose it read-only, so the wrapped reference cannot be swapped once the argument is
 * built. PortDeviceEventArgs also carries a WHY value that can still be changed after
 * construction.
 */
using A;

namespace A {
    #region Class PortContextCommand

    internal sealed class PortContextCommand : HHY {

        #region Private members

        private readonly NTY commandContext;
        private readonly JCY stateMachine;

        #endregion

        #region Constructor of the PortContextCommand class
        /// <summary>
        /// Neither argument is checked for null, so a null commandContext fails only when Execute
        /// runs, not here.
        /// </summary>
        public PortContextCommand(JCY stateMachine, NTY commandContext)
        {
            this.stateMachine = stateMachine;
            this.commandContext = commandContext;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// The JCY is only handed back here; no code in this class reads it.
        /// </summary>
        public JCY StateMachine
        {
            get { return this.stateMachine; }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Goes through commandContext.Context on every call, so it uses whatever Context the NTY
        /// holds at that moment.
        /// </summary>
        public void Execute()
        {
            this.commandContext.Context.K();
        }
        #endregion
    }
    #endregion


    #region Class PortEventArgs

    /// <summary>
    /// Same shape as PortStateEventArgs; the two differ only by type, so an event signature decides
    /// which one a handler gets.
    /// </summary>
    internal sealed class PortEventArgs : System.EventArgs {

        #region Private members

        private readonly NTY port;

        #endregion

        #region Constructor of the PortEventArgs class
        public PortEventArgs(NTY context)
        {
            this.port = context;
        }
        #endregion

        #region Public properties

        public NTY Port
        {
            get { return this.port; }
        }

        #endregion
    }
    #endregion


    #region Class PortStateEventArgs

    internal sealed class PortStateEventArgs : System.EventArgs {

        #region Private members

        private readonly NTY port;

        #endregion

        #region Constructor of the PortStateEventArgs class
        public PortStateEventArgs(NTY context)
        {
            this.port = context;
        }
        #endregion

        #region Public properties

        public NTY Port
        {
            get { return this.port; }
        }

        #endregion
    }
    #endregion


    #region Class PortDeviceEventArgs

    internal sealed class PortDeviceEventArgs : System.EventArgs
    {

        #region Private members

        private readonly NTY portDevice;
        /// <summary>
        /// Unlike portDevice this field is not readonly, because the EventType setter lets holders
        /// of the argument overwrite it.
        /// </summary>
        private WHY eventType;

        #endregion

        #region Constructor of the PortDeviceEventArgs class
        internal PortDeviceEventArgs(NTY portDevice, WHY eventArgs)
        {
            this.portDevice = portDevice;
            // Stored through the property setter, which only assigns the field, so this has the
            // same effect as writing eventType directly.
            this.EventType = eventArgs;
        }
        #endregion

        #region Public properties

        public NTY PortDevice
        {
            get { return this.portDevice; }
        }

        public WHY EventType
        {
            get { return this.eventType; }
            set { this.eventType = value; }
        }

        #endregion
    }
    #endregion


    #region Class DeviceEventArgs

    /// <summary>
    /// Device-level counterpart of PortEventArgs, wrapping an MTY instead of an NTY.
    /// </summary>
    internal sealed class DeviceEventArgs : System.EventArgs {

        #region Private members

        private readonly MTY device;

        #endregion

        #region Constructor of the DeviceEventArgs class
        public DeviceEventArgs(MTY device)
        {
            this.device = device;
        }
        #endregion

        #region Public properties

        public MTY Device
        {
            get { return this.device; }
        }

        #endregion
    }
    #endregion


    #region Class DeviceStateEventArgs

    internal sealed class DeviceStateEventArgs : System.EventArgs {

        #region Private members

        private readonly MTY device;

        #endregion

        #region Constructor of the DeviceStateEventArgs class
        public DeviceStateEventArgs(MTY device)
        {
            this.device = device;
        }
        #endregion

        #region Public properties

        public MTY Device
        {
            get { return this.device; }
        }

        #endregion
    }
    #endregion

}
