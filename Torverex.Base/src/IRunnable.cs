/*
 * Takes an array of arguments and returns one result; contravariant in input, covariant in output.
 */
namespace Torverex.Base
{
    public interface IRunnable<in TParamType, out TResultType>
    {
        TResultType Run(TParamType[] args);
    }
}
