/*
 * Defines a disposable runtime store of RDM topology elements keyed by RdmModelElementId, with
 * lookups by element id or by RdmIdentifier. Changes are published through four events covering
 * topology elements, model elements, attributes and scheduler priority. Elements enter through
 * AddTopologyElement and are taken out by id through RemoveTopologyElement.
 */
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using IRdmAttribute = Torverex.Contracts.Internal.Rdm.IRdmAttribute;
using System;
using System.Collections.Generic;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    public interface IRdmRunTimeModel : IDisposable
    {
        /// <summary>
        /// This is a read-only view, so callers change its contents only through the add and remove
        /// methods; a write made through this dictionary throws NotSupportedException.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyDictionary<RdmModelElementId, RdmTopologyElement> ReadOnlyTopologyElementDictionary { get; }
        RdmModelManager ModelManager { get; }

        event EventHandler<RdmModelTopologyElementChangedEventArgs> TopologyElementChanged;

        event EventHandler<RdmModelElementChangedEventArgs> RdmElementChanged;

        event EventHandler<RdmModelAttributeChangedEventArgs> RdmAttributeChanged;

        event EventHandler<RdmSchedulerPriorityChangedEventArgs> PriorityChanged;

        RdmTopologyElement GetTopologyElement(RdmModelElementId id);

        ICollection<RdmTopologyElement> GetTopologyElements(IEnumerable<RdmModelElementId> ids);

        /// <summary>
        /// Takes an RdmIdentifier rather than an element id and returns a collection, so callers
        /// must handle zero or several matches.
        /// </summary>
        ICollection<RdmTopologyElement> GetTopologyElements(RdmIdentifier id);

        bool ContainsTopologyElement(RdmModelElementId id);

        bool ContainsTopologyElement(RdmIdentifier id);

        /// <summary>
        /// Adds an <see cref="RdmTopologyElement"/> to the runtime model
        /// </summary>
        /// <param name="element">the <see cref="RdmTopologyElement"/> to add</param>
        /// <returns>false if an entity with the given ID has already been added. True if it is a new entity.</returns>
        bool AddTopologyElement(RdmTopologyElement element);

        void RemoveTopologyElement(RdmModelElementId elementId);

        void Reset();

        void ClearForTopologyElement(RdmTopologyElement topologyElement);

        ICollection<RdmModelElementId> FindElementIds(RdmIdentifier uid);

        ICollection<RdmTopologyElement> FindTopologyElements(RdmIdentifier uid);
    }
}
