using System;

namespace SympholightCore.DaliSL
{
    /// <summary>
    /// Carries which external line engine was added or removed, so handlers need not look it up
    /// again.
    /// </summary>
    internal class ExternalDaliLineEngineEventArgs : EventArgs
    {
        #pragma warning disable CA1034
        /// <summary>
        /// Nested inside the args class so that the event kind stays tied to this notice.
        /// </summary>
        public enum DaliLineEngineEventType
        {
            Add,

            Remove
        }
        #pragma warning restore CA1034

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalDaliLineEngineEventArgs"/> class.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="externalLineEngine">The external line engine.</param>
        public ExternalDaliLineEngineEventArgs(DaliLineEngineEventType eventType, ExternalDaliLine externalLineEngine)
        {
            this.EventType = eventType;

           // May be null, since the constructor does not check it.
           this.ExternalLineEngine = externalLineEngine;
        }

        /// <summary>
        /// The related external object.
        /// </summary>
        public ExternalDaliLine ExternalLineEngine { get; set; }

        /// <summary>
        /// The type of the event.
        /// </summary>
        public ExternalDaliLineEngineEventArgs.DaliLineEngineEventType EventType { get; set; }
    }
}
