namespace A
{
    /// <summary>
    /// Modbus function codes as they stand in the frame; an exception reply sets the high bit of
    /// the function code it answers.
    /// </summary>
    internal enum ModbusFunctionCode : byte
    {
        /// <summary>Read coils.</summary>
        E = 0x01,

        /// <summary>Read discrete inputs.</summary>
        H = 0x02,

        /// <summary>Read holding registers.</summary>
        U = 0x03,

        ReadInputRegisters = 0x04,

        WriteSingleCoil = 0x05,

        WriteSingleRegister = 0x06,

        WriteMultipleCoils = 0x0F,

        WriteMultipleRegisters = 0x10,

        /// <summary>Exception reply to read holding registers.</summary>
        D = 0x83,

        /// <summary>Exception reply to read input registers.</summary>
        L = 0x84,

        /// <summary>Exception reply to write single register.</summary>
        M = 0x86,

        /// <summary>Exception reply to write multiple registers.</summary>
        W = 0x90
    }
}
