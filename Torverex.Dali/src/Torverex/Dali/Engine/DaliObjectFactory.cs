using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    internal class DaliObjectFactory
    {
        /// <summary>
        /// Creates an instance of a DALI based LINE engine type (bus controller). 
        /// </summary>
        /// <param name="manager">DALI manager driver.</param>
        /// <param name="id">Identifier of the new DALI line engine.</param>
        /// <param name="lineInputType">Type of possible DALI with multiple input devices (20 input modes) on related line</param>
        public static IDaliLineEngine CreateDaliLineEngine(DaliManager manager, Guid id, DaliLineInputType lineInputType)
        {
            // The third constructor argument is always false for engines made here. LineInputType
            // is set right after construction.
            DaliLineEngine engine = new DaliLineEngine(manager, id, false) { LineInputType = lineInputType };
            return engine;
        }
    }
}
