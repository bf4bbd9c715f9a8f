namespace A
{
    /// <summary>
    /// Abstract base class for DALI device type extensions
    /// </summary>
    internal abstract class DaliRealBallastDtX : System.IDisposable
    {
        /// <summary>
        /// Common DALI real ballast
        /// </summary>
        public readonly DaliRealBallast ballast;

        /// <summary>
        /// Disposes this DALI real ballast DTX
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Fires when one of the current device settings changes
        /// </summary>
        /// <param name="e">Event arguments</param>
        public abstract void OnPropertyChanged(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs e);

        /// <summary>
        /// Every extension keeps the ballast it was created for and registers its properties in
        /// that ballast's property set.
        /// </summary>
        protected DaliRealBallastDtX(DaliRealBallast ballast) 
        { 
            this.ballast = ballast;
        }
    }
}
