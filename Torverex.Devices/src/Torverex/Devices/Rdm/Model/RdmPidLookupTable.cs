/*
 * Maps RDM parameter ids to well-known parameter definitions and answers whether a parameter may
 * be cached. Definitions keyed by pid live in one static dictionary shared by every table, so
 * enumeration and pid lookups see entries added through any instance. Lookups by identifier string
 * use a per-instance index that only AddEntry fills, so a table answers identifier queries only
 * for pids added through that same table.
 */
using System.Collections;
using System.Collections.Generic;

using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm.Model
{
    public class RdmPidLookupTable : IEnumerable<KeyValuePair<RdmParameterId, RdmWellKnownParameterDefinition>>
    {
        #region members

        /// <summary>
        /// Static and shared by every instance, while the identifier index is per instance, so a
        /// pid added by one table is still added to another table's identifier index with the
        /// shared definition.
        /// </summary>
        public static readonly Dictionary<RdmParameterId, RdmWellKnownParameterDefinition> LookUpDictionary = new Dictionary<RdmParameterId, RdmWellKnownParameterDefinition>();

        /// <summary>
        /// Maps identifier strings from RdmStaticDefs.GetIdentifierByPid to definitions; only
        /// AddEntry fills it.
        /// </summary>
        private Dictionary<string, RdmWellKnownParameterDefinition> _lookupDictionaryByIdentifier = new Dictionary<string, RdmWellKnownParameterDefinition>();

        #endregion

        public RdmPidLookupTable()
        {
        }

        #region Class public

        #region Methods public

        #region IEnumerable<KeyValuePair<RdmParameterId,RdmParameterDefinition>> members

        public IEnumerator<KeyValuePair<RdmParameterId, RdmWellKnownParameterDefinition>> GetEnumerator()
        {
            // Enumerates the static dictionary, so all tables yield the same entries.
            return LookUpDictionary.GetEnumerator();
        }

        #endregion

        public void AddEntry(RdmParameterId pid, RdmWellKnownParameterDefinition definition)
        {
            // A null definition is ignored. For a pid already in the shared dictionary, the given
            // definition is discarded and the stored one is indexed instead.
            if (definition == null || LookUpDictionary == null)
                return;

            if (LookUpDictionary.ContainsKey(pid) == false)
            {
                LookUpDictionary.Add(pid, definition);
                _lookupDictionaryByIdentifier.Add(RdmStaticDefs.GetIdentifierByPid(pid), definition);
            }
            else
            {
                string identifier = RdmStaticDefs.GetIdentifierByPid(pid);
                if (_lookupDictionaryByIdentifier.ContainsKey(identifier) == false)
                    _lookupDictionaryByIdentifier.Add(identifier, LookUpDictionary[pid]);
            }
        }

        public RdmWellKnownParameterDefinition GetEntry(RdmParameterId pid)
        {
            RdmWellKnownParameterDefinition definition;
            LookUpDictionary.TryGetValue(pid, out definition);
            return definition;
        }

        /// <summary>
        /// Unknown pids count as not cacheable.
        /// </summary>
        public bool IsCachable(RdmParameterId pid)
        {
            RdmWellKnownParameterDefinition definition = GetEntry(pid);
            return definition != null && definition.IsCacheable;
        }

        /// <summary>
        /// When the exact identifier is unknown, an identifier containing "min" uses the entry
        /// indexed under "min" if that exists. Failing that, one containing "max" uses the "max"
        /// entry; otherwise the result is false. A null identifier throws from the dictionary
        /// lookup.
        /// </summary>
        public bool IsCachable(string identifier)
        {
            RdmWellKnownParameterDefinition definition = GetDefinitionByIdentifier(identifier);
            if (definition != null)
                return definition.IsCacheable;

            // special behaviour for Torverex.Sympholight.GenericModel.ParameterAttribute.SearchBy
            if (identifier.Contains("min"))
            {
                definition = GetDefinitionByIdentifier("min");
                if (definition != null)
                    return definition.IsCacheable;
            }
            if (identifier.Contains("max"))
            {
                definition = GetDefinitionByIdentifier("max");
                if (definition != null)
                    return definition.IsCacheable;
            }
            return false;
        }

        public bool ContainsKey(RdmParameterId pid)
        {
            return LookUpDictionary.ContainsKey(pid);
        }

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #endregion

        #endregion

        #region Class private

        #region Members

        private RdmWellKnownParameterDefinition GetDefinitionByIdentifier(string identifier)
        {
            RdmWellKnownParameterDefinition definiton;
            _lookupDictionaryByIdentifier.TryGetValue(identifier, out definiton);
            return definiton;
        }


        #endregion

        #endregion
    }
}
