/*
 * Hands out one lazily created shared ModbusManagerImpl and disposes managers on request. Clearing
 * the shared reference lets a later GetModbusManager call build a fresh instance.
 */
namespace Torverex.Modbus
{
    public static class ModbusManagerFactory
    {
        #region Private Fields

        private static ModbusManagerImpl sharedManager;

        #endregion Private Fields

        #region Public Methods

        public static IModbusManager GetModbusManager()
        {
            // The manager is created on the first call, and every later call returns that same
            // instance until it is disposed.
            if (sharedManager == null)
            {
                sharedManager = new ModbusManagerImpl();
            }
            return sharedManager;
        }

        /// <summary>
        /// Passing the shared manager or null disposes the shared manager and clears it, so the
        /// next request creates a new one.
        /// </summary>
        public static void DisposeModbusManager(ref IModbusManager modbusManager)
        {
            if (modbusManager != null)
            {
                // This is a reference comparison, so any other manager is disposed while the
                // shared one is left alone.
                if (modbusManager == sharedManager)
                {
                    sharedManager.Dispose();
                    sharedManager = null;
                }
                else
                {
                    modbusManager.Dispose();
                }

                // Clearing the caller's variable through ref keeps the disposed instance from
                // being used again.
                modbusManager = null;
            }
            else
            {
                if (sharedManager != null)
                {
                    sharedManager.Dispose();
                    sharedManager = null;
                }
            }
        }

        #endregion Public Methods
    }
}
