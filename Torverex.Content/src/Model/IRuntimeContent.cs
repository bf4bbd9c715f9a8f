/*
 * Contract for the runtime store of content objects. It registers ContentObjectFactory instances
 * and finds them by type or content class, and it resolves types by name or identifier. It creates
 * RuntimeContentObject instances from a factory and Guid or from a DesignTimeContentObject spec.
 * It also looks up, lists and removes live instances, and raises events for property changes,
 * content changes and finished cleanups.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Torverex.Base.Cooperation;
using Torverex.Contracts.Internal.Common;


namespace Torverex.Content.Model
{
    public interface IRuntimeContent
    {
        event EventHandler<ValueEventArgs<RuntimeProperty>> PropertyChanged;

        event NotifyCollectionChangedEventHandler ContentChanged;

        event EventHandler<ItemCollectionEventArgs<RuntimeContentObject>> CleanupFinished;

        IEnumerable<ContentObjectFactory> Factories { get; }

        ICooperationServer CooperationServer { get; }

        IEnumerable<ContentObjectType> RegisteredTypes { get; }

        RuntimeContentObject Create(ContentObjectFactory factory, Guid id);

        RuntimeContentObject Create(DesignTimeContentObject spec, ContentObjectFactory factory = null);

        RuntimeContentObject EnforceInstance(DesignTimeContentObject spec);

        void Register(ContentObjectFactory factory);

        ContentObjectFactory FindFactory(ContentObjectType type);

        IList<ContentObjectFactory> FindAll(ContentClass contentClass);

        ContentObjectType FindContentObjectTypeByName(string typeName);

        ContentObjectType FindContentObjectTypeByIdentifier(string typeIdentifier);

        void Clear();

        void Reset();

        void Cleanup();

        /// <summary>
        /// addReference defaults to true; pass false to look up an instance without requesting a
        /// reference.
        /// </summary>
        RuntimeContentObject GetInstance(Guid id, bool addReference = true);

        List<RuntimeContentObject> GetAllInstances(ContentClass classFilter = null);

        RuntimeContentObject GetObjectByIdentifier(string identifier);

        void Remove(RuntimeContentObject runtimeContentObject);
    }
}
