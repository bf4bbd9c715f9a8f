namespace SympholightCore.Workflow.Model
{
    using System;
    using SympholightCore.Workflow.Model.Descriptors;

    /// <summary>
    /// <para>
    /// Describes an outbound event port.
    /// </para>
    /// </summary>
    public interface IDesignTimeEventOutPort : IDesignTimePort
    {
        /// <summary>
        /// <para>
        /// This event is fired to indicate the event is requested to be executed
        /// </para>
        /// </summary>
        event EventHandler OutputEventExecutionRequested;

        /// <summary>
        /// <para>
        /// Notifies that the output event execution is requested to be executed
        /// </para>
        /// </summary>
        void OnOutputEventExecutionRequested();
    }
}
