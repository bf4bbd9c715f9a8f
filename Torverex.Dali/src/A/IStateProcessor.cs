/*
 * One-method contract whose Process takes an AH and an AI.
 */
namespace A
{
    internal interface IStateProcessor
    {
        void Process(AH first, AI second);
    }
}
