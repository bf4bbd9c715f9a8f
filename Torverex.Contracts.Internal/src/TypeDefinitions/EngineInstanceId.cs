using System;

namespace Torverex.Contracts.Internal.TypeDefinitions
{
    /// <summary>
    /// Identifies a single engine in a lighting system by its 32 character identifier, as it is
    /// carried in key-value store messages.
    /// </summary>
    public sealed class EngineInstanceId : IEngineInstanceId
    {
        /// <summary>
        /// The length of the identifier text.
        /// </summary>
        public const int IdentifierLength = 32;

        /// <summary>
        /// The id of no engine.
        /// </summary>
        public static readonly EngineInstanceId Empty = new EngineInstanceId(new string('0', IdentifierLength));

        private readonly string _identifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="EngineInstanceId"/> class.
        /// </summary>
        /// <param name="identifier">The identifier text of the engine.</param>
        public EngineInstanceId(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            _identifier = identifier;
        }

        /// <summary>
        /// Two ids are equal when their identifier texts are equal.
        /// </summary>
        public bool Equals(IEngineInstanceId other)
        {
            return other != null && string.Equals(_identifier, other.ToString(), StringComparison.Ordinal);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as IEngineInstanceId);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(_identifier);
        }

        /// <summary>
        /// Returns the identifier text.
        /// </summary>
        public override string ToString()
        {
            return _identifier;
        }
    }
}
