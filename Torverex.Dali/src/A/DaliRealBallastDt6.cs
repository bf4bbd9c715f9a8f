namespace A
{
    /// <summary>
    /// Manages the real ballast DT6 properties
    /// </summary>
    internal sealed class DaliRealBallastDt6 : DaliRealBallastDtX
    {
        /// <summary>
        /// Dimming curve property
        /// </summary>
        internal readonly DX dimmingCurve;

        /// <summary>
        /// Creates a new real DT6 instance
        /// </summary>
        /// <param name="ballast">A common ballast instance</param>
        internal DaliRealBallastDt6(DaliRealBallast ballast) 
            : base(ballast) 
        { 
            // The only DT6 property; its changes reach DaliRealBallast.OnPropertyChanged, which
            // sets DimmingCurve and refreshes the levels.
            dimmingCurve = new DX(this.ballast.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt6DimmingCurve, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 255, LH.XH.D, 0u, false, byte.MaxValue, null);
        }

        /// <inheritdoc/>
        public override void Dispose() 
        { 
            dimmingCurve?.Dispose(); 
        }

        /// <inheritdoc/>
        public override void OnPropertyChanged(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs e)
        { 
        }
    }
}
