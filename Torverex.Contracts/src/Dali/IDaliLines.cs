/*
 * Looks up DALI lines by Guid or identifier string, or lists all of them.
 */
using System;

namespace Torverex.Contracts.Dali
{
    public interface IDaliLines
    {
        int Count { get; }
        ILine GetById(Guid id);
        ILine GetByIdentifier(string identifier);
        ILine[] GetAllLines();
    }
}
