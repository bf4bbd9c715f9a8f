/*
 * Single-method contract taking a DaliCommandSequence after evaluation. Its signature matches
 * IDaliCommandSequenceObserver.
 */
namespace Torverex.Dali.Engine
{
    internal interface IDaliCommandProcessor
    {
        void OnCommandSequenceEvaluated(DaliCommandSequence sequence);
    }
}
