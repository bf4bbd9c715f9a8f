using System;
using System.Collections.Generic;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Hard coded black-list für Parameter die auch nach dem Excludegroup-CMD negativ geantwortet haben oder anderweitige Probleme mit Devices verursachen.
    /// </summary>
    /// <remarks>
    /// Hartkodiert, da ansonsten derart spezielle Daten an sehr viele Stellen im Code geätzt werden müssten.
    /// </remarks>
    internal class RdmParameterBlacklist
    {
        /// <summary>
        /// Statisches Excluder-Array. Als KVP könnten die PIDs / SoftwareVersionIds auch vom Hersteller abhängen.
        /// ManufacturerID, DeviceModelId, SoftwareVersionId, PIDs
        /// </summary>
        private static readonly Dictionary<RdmParameterBlacklistEntryKey, HashSet<ushort>> _blacklist;

        static RdmParameterBlacklist()
        {
            // Add throws on a duplicate key. Each key may appear only once, and further PIDs
            // belong in its existing set.
            _blacklist = new Dictionary<RdmParameterBlacklistEntryKey, HashSet<ushort>>();
            {
                _blacklist.Add(new RdmParameterBlacklistEntryKey
                { ManufacturerId = 0x4F4C, SoftwareVersionId = 0x1000000, DeviceModelId = 0x3B },
                    new HashSet<ushort> { 0x0104 });
                
                // 20300, 16777216, 59, [260]
            }
        }

        #region Public methods
        /// <summary>
        /// Prüft, ob der übergebene <see cref="ushort"/> per <see cref="RdmParameterBlacklistEntryKey"/> in der Datenstruktur gefunden wurde.
        /// </summary>
        /// <param name="manufacturerId">ID des Herstellers des Geräts.</param>
        /// <param name="deviceModelId">Das Model des Geräts.</param>
        /// <param name="softwareVersionId">Die Software-Version des Geräts.</param>
        /// <param name="pid">Die PID-ID.</param>
        public static bool IsBlacklisted(ushort manufacturerId, ushort deviceModelId, uint softwareVersionId,
            ushort pid)
        {
            // A hit needs all three ids to form a key equal to a stored one. A device without an
            // entry returns false for every PID.
            var current = new RdmParameterBlacklistEntryKey
            {
                ManufacturerId = manufacturerId,
                DeviceModelId = deviceModelId,
                SoftwareVersionId = softwareVersionId
            };

            // The dictionary is written only in the static constructor, and this method only reads
            // it.
            return _blacklist.TryGetValue(current, out HashSet<ushort> pids) && pids.Contains(pid);
        }
        #endregion
    }
}
