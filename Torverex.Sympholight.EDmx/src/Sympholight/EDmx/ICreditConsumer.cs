namespace Torverex.Sympholight.EDmx
{
    /// <summary>
    /// An object that may take one DMX credit from the <see cref="CreditManager"/>.
    /// </summary>
    public interface ICreditConsumer
    {
        /// <summary>
        /// The identifier of the consumer; the credit assignment is sent to every instance by it.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Whether the consumer asks for a credit. Consumers that do not are passed over.
        /// </summary>
        bool IsCreditEnabled { get; }
    }
}
