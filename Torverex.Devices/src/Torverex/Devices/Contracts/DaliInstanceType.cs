namespace Torverex.Devices.Contracts
{
    /// <summary>
    /// The instance types (the byte <c>InstanceType</c> of a DALI-2 input event) that the generic
    /// input block and its absolute input subclass take.
    /// </summary>
    public static class DaliInstanceType
    {
        /// <summary>
        /// The generic instance type: 0, as the line engine reports an event frame of instance type 0.
        /// </summary>
        public const byte Generic = 0;

        /// <summary>
        /// The events of the generic input (DaliStdInputGeneric, the input of the generic input block's
        /// factory): instance type 0 in their frames, so the generic block receives them.
        /// </summary>
        public const byte Device = 0;

        /// <summary>
        /// The events of the absolute input (DaliStdInputAbsolute, the input of the absolute input block's
        /// factory): instance type 2 in their frames, so the absolute block receives them.
        /// </summary>
        public const byte Group = 2;
    }
}
