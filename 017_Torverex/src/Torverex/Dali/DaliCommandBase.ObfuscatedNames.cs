using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali
{
    /// <summary>
    /// The short names under which the command library of namespace A (ControlGearCommands.cs, MorphologyCases.cs,
    /// the input-device sequences, ...) reaches this command base; each one hands on to the
    /// readable member it stands for.
    /// </summary>
    internal abstract partial class DaliCommandBase
    {
        #region Constructor

        /// <summary>
        /// Constructor in the form that the command classes of namespace A call.
        /// </summary>
        internal DaliCommandBase(DaliProtocolType protocol,
                    ZG mode,
                    bool replyAck,
                    CommandPriority com,
                    byte protocolVersion,
                    byte bitCount)
            : this(protocol, (ExplicitModeType)mode, replyAck, com, protocolVersion, bitCount)
        {
        }
        #endregion

        #region Frame bytes

        /// <summary>
        /// Gets or sets the address byte of a 16-bit forward frame, in Data[1].
        /// </summary>
        internal byte O
        {
            get { return Destination; }
            set { Destination = value; }
        }

        /// <summary>
        /// Gets or sets the opcode (data byte) of a 16-bit forward frame, in Data[0].
        /// </summary>
        internal byte S
        {
            get { return Opcode; }
            set { Opcode = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Short name of <see cref="GetDaliAddress(DaliAddressType, byte, bool)"/>.
        /// </summary>
        internal byte K(DaliAddressType destinationType, byte address, bool reply)
        {
            return GetDaliAddress(destinationType, address, reply);
        }

        /// <summary>
        /// Short name of <see cref="GetDaliAddress(DaliAddressType, byte, bool, DaliProtocolType, out byte)"/>.
        /// </summary>
        internal static bool K(DaliAddressType destinationType, byte address, bool reply, DaliProtocolType protocol, out byte outputDaliAddress)
        {
            return GetDaliAddress(destinationType, address, reply, protocol, out outputDaliAddress);
        }

        /// <summary>
        /// Short name of <see cref="DaliAddr(DaliAddressType, byte)"/>.
        /// </summary>
        internal byte K(DaliAddressType dAdr, byte b)
        {
            return DaliAddr(dAdr, b);
        }

        /// <summary>
        /// Short name of <see cref="DaliInpCommand(byte)"/>.
        /// </summary>
        internal byte D(byte b)
        {
            return DaliInpCommand(b);
        }
        #endregion

        #region Inner Region

        /// <summary>
        /// Short names of <see cref="ExplicitModeType"/>.
        /// </summary>
        internal enum ZG : int
        {
            /// <summary>No explicit address: the command gets no answer.</summary>
            K = ExplicitModeType.None,
            /// <summary>Unicast with destination: the command waits for a backward frame.</summary>
            D = ExplicitModeType.Destination,
            /// <summary>Sent with source.</summary>
            M = ExplicitModeType.Source
        }
        #endregion
    }
}
