/*
 * Holds one effect's plain data and shows its timing to IEffect callers as TimeSpan values. Start,
 * Offset and Length are stored as long counts, and each explicit IEffect property multiplies the
 * count by 10 to get ticks, so one stored unit is one microsecond.
 */
namespace Torverex.Content.AbstractionLayer.Effects
{
    using System;

    using Torverex.Contracts.Content.Effects;
    using Torverex.Contracts.Internal.Content.Effects;

    internal class Effect : IEffectInternal
    {
        #region Construction and Destruction

        public Effect()
        {
        }

        #endregion

        #region IEffect implementation

        public string GroupIdentifier { get; set; }

        public Guid Id { get; set; }

        public string LayoutIdentifier { get; set; }

        /// <summary>
        /// For example, a stored Length of 1500000 becomes 15000000 ticks, which is 1.5 seconds.
        /// </summary>
        TimeSpan IEffect.Length => new TimeSpan(Length * 10);

        public long Length { get; set; }

        public string Name { get; set; }

        public string Identifier { get; set; }

        TimeSpan IEffect.Offset => new TimeSpan(Offset * 10);

        public long Offset { get; set; }

        public string SequenceIdentifier { get; set; }

        TimeSpan IEffect.Start => new TimeSpan(Start * 10);

        public long Start { get; set; }

        public Guid TargetGroupId { get; set; }

        #endregion
    }
}
