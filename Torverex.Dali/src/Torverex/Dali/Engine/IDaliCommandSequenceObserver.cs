/*
 * Single-method observer given an evaluated DaliCommandSequence. Its method signature is identical
 * to IDaliCommandProcessor's.
 */
namespace Torverex.Dali.Engine
{
    internal interface IDaliCommandSequenceObserver
    {
        void OnCommandSequenceEvaluated(DaliCommandSequence sequence);
    }
}
