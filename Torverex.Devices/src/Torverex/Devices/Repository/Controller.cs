namespace Torverex.Devices.Repository
{
    using Torverex.Base.Internal;
    using Torverex.Contracts.Internal.KeyValueStore;
    using Torverex.Sympholight.RedisKeyValueStore;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// <see cref="ControllerRepository"/> is the class object of all sympholight controller objects<para />
    /// </summary>
    public abstract class Controller : StoredObject
    {
        /// <summary>
        /// All controllers share this namespace name. Each one is told apart by the identifier
        /// passed to CreateNamespace.
        /// </summary>
        public static string DefaultNamespace = StoredObject.NamespaceBase + LiteralConstants.NamespaceSeparator + ControllerDesignators.ControllerDesignator;
        public static string MacProperty = "Mac";
        /// <summary>
        /// Per-port keys append the port index with no separator, so port 3 uses "PortLength3",
        /// "UniverseId3" and "IsEpixEnabled3".
        /// </summary>
        public static string PortLengthProperty = "PortLength";
        public static string UniverseIdProperty = "UniverseId";
        public static string IsEpixEnabledProperty = "IsEpixEnabled";

        //other properties
        private IStoredPropertyNamespace _storedPropertyNamespace;
        private readonly int _portCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="Controller"/> class.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="repositoryIdentifier">The repository identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="portCount">The port count.</param>
        /// <exception cref="InvalidOperationException">Property Namespace already existing!</exception>
        protected Controller(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string type, string identifier, int portCount)
            : base(database, propertyFactory, repositoryIdentifier, type, identifier)
        {
            // A false result from CreateNamespace is taken to mean the namespace already exists.
            // Construction then fails before any property is created.
            if (!CreateNamespace(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier, DefaultNamespace, out _storedPropertyNamespace))
            {
                throw new InvalidOperationException(Contracts.KeyEntries.InvalidOperationExceptionPropertyNamespaceAlreadyExisting);
            }
            // The Mac property starts as an empty string until a value is stored.
            _storedPropertyNamespace.CreateProperty<string>(LiteralConstants.String, MacProperty, "");
            _portCount = portCount;
            // A port count of zero or less creates no port properties.
            for (int i = 0; i < portCount; i++)
            {
                CreatePortProperties(i);
            }
        }

        /// <summary>
        /// Gets the port count.
        /// </summary>
        /// <value>
        /// The port count.
        /// </value>
        public int PortCount
        {
            get { return _portCount; }
        }

        void CreatePortProperties(int port)
        {
            // Each port starts with length 512, universe id -1 and the pixel-mode flag off.
            _storedPropertyNamespace.CreateProperty<long>(LiteralConstants.LongInt, PortLengthProperty + port, 512L);
            _storedPropertyNamespace.CreateProperty<Int64>(LiteralConstants.LongInt, UniverseIdProperty + port, -1);
            _storedPropertyNamespace.CreateProperty<bool>(LiteralConstants.Boolean, IsEpixEnabledProperty + port, false);
        }

        /// <summary>
        /// Left empty because every stored property is created in the constructor.
        /// </summary>
        public override void Initialize()
        {

        }

        /// <summary>
        /// Controllers take no object commands.
        /// </summary>
        public override void OnObjectCommand(string command)
        {
        }
    }
}
