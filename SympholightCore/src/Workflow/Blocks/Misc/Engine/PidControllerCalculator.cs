/*
 * Computes a clamped PID output from SetPoint and ProcessVariable, timed by HighResolutionCounter.
 * Each Calculate measures dt in seconds since the previous call and adds to the integral term,
 * which is held within the output limits. The derivative is taken from the change in the process
 * variable, not the change in error. Until Reset or ResetTimer sets the timestamp, the first
 * Calculate uses the proportional term only.
 */
using Torverex.Base.Utils;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class PidControllerCalculator
    {
        private readonly double _outputMax;
        private readonly double _outputMin;

        private long _lastTimerElapsed;  
        private double _processVariable;
        private double _processVariableLast;
        private double _integralTerm;

        public PidControllerCalculator(double gainProportional, double gainIntegral, double gainDerivative, double outputMin, double outputMax)
        {
            GainDerivative = gainDerivative;
            GainIntegral = gainIntegral;
            GainProportional = gainProportional;
            _outputMax = outputMax;
            _outputMin = outputMin;
            _lastTimerElapsed = 0;
        }

        public double GainDerivative { get; set; }
        public double GainIntegral { get; set; }
        public double GainProportional { get; set; }

        public double ProcessVariable
        {
            get { return _processVariable; }
            set
            {
                // Each assignment keeps the previous value for the derivative, so the process
                // variable should be set once before each Calculate.
                _processVariableLast = _processVariable;
                _processVariable = value;
            }
        }

        public double SetPoint { get; set; }

        public void Reset()
        {
            _integralTerm = 0;
            _lastTimerElapsed = HighResolutionCounter.Microseconds;
        }

        public void ResetTimer()
        {
            _lastTimerElapsed = HighResolutionCounter.Microseconds;
        }

        public double Calculate()
        {
            // Calculate error
            var error = SetPoint - ProcessVariable;

            var derivativeTerm = 0.0;
            var now = HighResolutionCounter.Microseconds;
            // A zero timestamp marks that no time base exists yet, so the integral and derivative
            // terms are skipped.
            if (_lastTimerElapsed > 0)
            {
                var dt = (now - _lastTimerElapsed)/1000000.0;
                _integralTerm += GainIntegral*error*dt;
                // Clamping the integral to the output limits keeps it from growing without bound
                // while the output is saturated.
                _integralTerm = MathHelper.Clamp(_integralTerm, _outputMin, _outputMax);
                var deltaInput = _processVariable - _processVariableLast;
                derivativeTerm = GainDerivative*(deltaInput/dt);
            }
            _lastTimerElapsed = now;

            var proportionalTerm = GainProportional*error;
            // The derivative acts on the measurement, so it is subtracted. For example, with
            // SetPoint 10, a process variable of 7 and a proportional gain of 2, the proportional
            // term is 6.
            var output = proportionalTerm + _integralTerm - derivativeTerm;
            output = MathHelper.Clamp(output, _outputMin, _outputMax);
            return output;
        }
    }
}
