/*
 * Observer that receives a new DaliCommandInterpretation along with a DaliRealDevices instance.
 */
namespace Torverex.Dali.Engine
{
    internal interface IDaliBusCommandInterpreterObserver
    {
        void OnNewDaliCommandInterpretion(DaliCommandInterpretation interpretation, DaliRealDevices devices);
    }
}
