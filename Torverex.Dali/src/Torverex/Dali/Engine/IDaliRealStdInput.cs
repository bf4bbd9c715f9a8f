namespace Torverex.Dali.Engine
{
    public interface IDaliRealStdInput
    {
        /// <summary>
        /// Returns a bool so the caller can tell whether the instance was created and added.
        /// </summary>
        bool CreateAndAddInstance(byte instanceNo, byte instanceType);
    }
}
