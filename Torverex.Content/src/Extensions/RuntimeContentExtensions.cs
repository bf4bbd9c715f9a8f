/*
 * Finds the sequence that contains a given runtime sequence item. It scans every instance of the
 * Sequence class and walks each one's object-reference properties depth-first. Only references to
 * objects of the ColorEffect2DSequenceItem type are followed. The first sequence whose walk
 * reaches an object with the item's ID is returned, or null if none does.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Sequencer;

namespace Torverex.Content.Extensions
{
    public static class RuntimeContentExtensions
    {
        public static RuntimeContentObject GetSequenceForSequenceItem(this RuntimeContent runtimeContent,
                                                                      RuntimeContentObject sequenceItem)
        {
            // Sequences are tried in the order GetAllInstances yields them, so an item reachable
            // from two sequences resolves to the first.
            foreach (RuntimeContentObject sequence in runtimeContent.GetAllInstances(Sequence.Class))
                    if (IsSequenceForSequenceItem(sequence, sequenceItem))
                        return sequence;

            return null;
        }

        private static bool IsSequenceForSequenceItem(RuntimeContentObject contentObject,
                                                      RuntimeContentObject sequenceItem)
        {
            // The ID test also applies at the top level, so passing a sequence as the item returns
            // that sequence itself.
            if (sequenceItem.ID == contentObject.ID)
                return true;

            foreach (RuntimeProperty property in contentObject.Properties)
            {
                ObjectRefRuntimeProperty singleRefProperty = property as ObjectRefRuntimeProperty;

                if (singleRefProperty != null)
                {
                    // Null references are skipped, and objects of any other type are not descended
                    // into, so their children are never searched.
                    if (singleRefProperty.Value != null &&
                        singleRefProperty.Value.Type == ColorEffect2DSequenceItem.Type &&
                        IsSequenceForSequenceItem(singleRefProperty.Value, sequenceItem))
                        return true;
                }
                else
                {
                    ObjectRefCollectionRuntimeProperty collectionRefProperty =
                        property as ObjectRefCollectionRuntimeProperty;

                    if (collectionRefProperty != null)
                    {
                        // Each collection element gets the same type test and recursion as a
                        // single reference.
                        foreach (RuntimeContentObject refItem in collectionRefProperty.Value)
                            if (refItem.Type == ColorEffect2DSequenceItem.Type &&
                                IsSequenceForSequenceItem(refItem, sequenceItem))
                                return true;
                    }
                }
            }

            return false;
        }
    }
}
