namespace SympholightCore.Workflow.Model
{
    using System;
    using SympholightCore.Workflow.Model.Descriptors;

    /// <summary>
    /// <para>
    /// Describes an inbound event port.
    /// </para>
    /// </summary>
    public interface IDesignTimeEventInPort : IDesignTimePort
    {
        /// <summary>
        /// <para>
        /// This event is fired to indicate the event is requested to be executed
        /// </para>
        /// </summary>
        event EventHandler InputEventExecutionRequested;

        /// <summary>
        /// <para>
        /// Notifies that the input event execution is requested to be executed
        /// </para>
        /// </summary>
        void OnInputEventExecutionRequested();
    }
}
