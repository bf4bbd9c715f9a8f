/*
 * Read-only description of one placed effect: its Guid and name, its identifiers within layout,
 * group and sequence, and its timing as Start, Offset and Length.
 */
using System;

namespace Torverex.Contracts.Content.Effects
{
    public interface IEffect
    {
        string GroupIdentifier { get; }

        Guid Id { get; }

        string LayoutIdentifier { get; }

        TimeSpan Length { get; }

        string Name { get; }

        string Identifier { get; }

        TimeSpan Offset { get; }

        string SequenceIdentifier { get; }

        TimeSpan Start { get; }

        Guid TargetGroupId { get; }
    }
}
