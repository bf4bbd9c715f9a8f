/*
 * Carries the UpdateCallerType given at construction as EventArgs for topology-load notifications,
 * and returns it unchanged through CallerType.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
namespace Torverex.Devices.Configuration
{
    using System;

    /// <summary>
    /// Provides information about the topology being loaded.
    /// </summary>
    public class LoadedTopologyObserverEvent : EventArgs
    {
        #region Fields (1)

        /// <summary>
        /// This field is readonly, so the caller type cannot change once the event object is built.
        /// </summary>
        private readonly UpdateCallerType m_callerType;

        #endregion Fields

        #region Constructors (1)

        public LoadedTopologyObserverEvent(UpdateCallerType callerType)
        {
            m_callerType = callerType;
        }

        #endregion Constructors

        #region Properties (1)

        /// <summary>Gets the caller type</summary>
        public UpdateCallerType CallerType 
        { 
            get
            {
                return m_callerType;
            }
        }

        #endregion Properties

    }
}
