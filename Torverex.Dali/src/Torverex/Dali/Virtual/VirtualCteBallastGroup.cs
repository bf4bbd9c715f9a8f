namespace Torverex.Dali
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A group of ballasts across lines, with its last target values and the actions told about
    /// them.
    /// </summary>
    internal sealed class VirtualCteBallastGroup
    {
        #region Constructors

        public VirtualCteBallastGroup(Guid groupId, string displayName)
        {
            GroupId = groupId;
            DisplayName = displayName ?? string.Empty;
        }

        #endregion

        #region Properties

        public Guid GroupId { get; }

        public string DisplayName { get; set; }

        /// <summary>
        /// DALI group number of this group on each line (lines where it got none are missing).
        /// </summary>
        public Dictionary<Guid, byte> DaliGroupByLine { get; } = new Dictionary<Guid, byte>();

        public byte TargetArcValue { get; set; }

        public double TargetHue { get; set; }

        public double TargetSaturation { get; set; }

        public ushort TargetColorTemperature { get; set; }

        public bool IsInitialized { get; set; }

        public Action<Guid, double> OnTargetLightLevelChanged { get; set; }

        public Action<Guid, double> OnTargetHueLevelChanged { get; set; }

        public Action<Guid, double> OnTargetSaturationLevelChanged { get; set; }

        public Action<Guid, ushort> OnTargetColorTemperatureChanged { get; set; }

        #endregion
    }
}
