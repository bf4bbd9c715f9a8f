/*
 * Adds the DT6 dimming curve byte property to the ballast's shared Properties collection and
 * disposes it again when the ballast removes the extension.
 */
namespace Torverex.Dali.Engine
{

    using Torverex.Devices.Contracts.Internal.Dali.Engine;

    internal class DaliConfigBallastExtensionDt6 : DaliConfigBallastExtension
    {
        internal readonly DaliByteProperty PropObjDt6DimmingCurve;

        internal DaliConfigBallastExtensionDt6(DaliConfigBallast @base)
            : base(@base)
        {
            // The curve starts at 0, which DaliConfigBallast maps to Logarithmic when a change
            // event for this id arrives.
            this.PropObjDt6DimmingCurve = new DaliByteProperty(this.Base.Properties, DaliDevicePropertyIds.PropIdDt6DimmingCurve, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 0xFF, DaliBaseProperty.UpdatePriority.Initial);
        }

        public override void Dispose()
        {
            this.PropObjDt6DimmingCurve?.Dispose();
        }

        /// <summary>
        /// Left empty because DaliConfigBallast itself reacts to the curve id.
        /// </summary>
        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
        }
    }
}
