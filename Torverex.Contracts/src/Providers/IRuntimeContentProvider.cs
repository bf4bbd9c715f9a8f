/*
 * Runtime content access: sequences by identifier and mutex groups by numeric id, both also as
 * arrays, plus the grand master float.
 */
using Torverex.Contracts.Content;

namespace Torverex.Contracts.Providers
{
    public interface IRuntimeContentProvider
    {
        // Sequences
        ISequence GetSequence(string identifier);
        ISequence[] Sequences { get; }

        // MutexGroups
        IMutexGroup GetMutexGroup(int id);
        IMutexGroup[] MutexGroups { get; }

        float GrandMaster { get; set; }
    }
}
