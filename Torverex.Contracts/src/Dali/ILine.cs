/*
 * A DALI line known by both a Guid and an identifier string.
 */
using System;

namespace Torverex.Contracts.Dali
{
    public interface ILine
    {
        Guid Id { get; }
        
        string Identifier { get; }
    }
}
