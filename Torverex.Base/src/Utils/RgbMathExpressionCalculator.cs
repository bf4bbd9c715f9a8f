using System;
using System.Globalization;
using Flee.PublicTypes;
using Torverex.Base.Properties;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Wraps one Flee context holding three double variables and at most one compiled expression.
    /// </summary>
    public sealed class RgbMathExpressionCalculator
    {
        private readonly ExpressionContext _context;
        private IGenericExpression<double> _compiledExpression;
    
        /// <summary>
        /// Creates a new eqution calculator instance and initialises the available parameters 
        /// for red, green and blue to zero.
        /// </summary>
        public RgbMathExpressionCalculator()
        {
            // Variables live in the context, so every expression compiled here reads the current
            // parameter values when evaluated.
            _context = new ExpressionContext();
            
            // Allow for use of inbuilt math functions.
            _context.Imports.AddType(typeof(Math));

            // Setup invariant culture context so that expressions evaluate in locale independent way
            _context.Options.ParseCulture = CultureInfo.InvariantCulture;

            // Initialize RGB parameter values to zero.
            _context.Variables.Add(StringTable.Get(3136), 0.0d);
            // The names are set once here and looked up again on every property access, so each
            // must match its property.
            _context.Variables.Add(StringTable.Get(3139), 0.0d);
            _context.Variables.Add(StringTable.Get(3142), 0.0d);
        }

        /// <summary>
        /// Gets and sets the red parameter value used for evaluation.
        /// </summary>
        public double ParamR
        {
            get { return _context.Variables.GetVariableValueInternal<double>(StringTable.Get(3136)); }
            set { _context.Variables[StringTable.Get(3136)] = value; }
        }

        /// <summary>
        /// Gets and sets the green parameter value used for evaluation.
        /// </summary>
        public double ParamG
        {
            get { return _context.Variables.GetVariableValueInternal<double>(StringTable.Get(3139)); }
            set { _context.Variables[StringTable.Get(3139)] = value; }
        }

        /// <summary>
        /// Gets and sets the blue parameter value used for evaluation.
        /// </summary>
        public double ParamB
        {
            get { return _context.Variables.GetVariableValueInternal<double>(StringTable.Get(3142)); }
            set { _context.Variables[StringTable.Get(3142)] = value; }
        }

        /// <summary>
        /// Indicates whether or not the expression has been compiled and is available for calculations.
        /// </summary>
        public bool IsExpressionCompiled
        {
            get { return _compiledExpression != null; }
        }

        /// <summary>
        /// Compile an expression for evaluation.
        /// </summary>
        public void CompileExpression(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                // Empty input fails before Flee is called, with an ArgumentException instead of a
                // compile exception.
                throw new ArgumentException(Resources.ArgumentNullOrEmpty, StringTable.Get(3145));
            }

            try
            {
                // The expression must evaluate to double.
                _compiledExpression = _context.CompileGeneric<double>(expression);
            }
            catch (Exception)
            {
                // A failed compile clears any earlier expression so an old one can't be evaluated
                // by mistake; the error is rethrown.
                _compiledExpression = null;
                throw;
            }
        }

        /// <summary>
        /// Evaluates the compiled math expression with the currently assigned parameter values.
        /// <seealso cref="RgbMathExpressionCalculator"/> for parameter value assignment.
        /// </summary>
        /// <returns>The value of the expression evaluation.</returns>
        public double EvaluateExpression()
        {
            if (_compiledExpression == null)
            {
                // CompileExpression must succeed first.
                throw new InvalidOperationException(Resources.ExpressionNotCompiledFailue);
            }

            // Evaluates with the values set through ParamR, ParamG and ParamB.
            return _compiledExpression.Evaluate();
        }

        /// <summary>
        /// Validates the passed in expression string.
        /// </summary>
        /// <param name="expression">The expression to validate.</param>
        /// <param name="errorMessage">The error message if a failure occured.</param>
        /// <returns>True if the expression is valid, otherwise false.</returns>
        public static bool ValidateExpression(string expression, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Check for empty expression
                if (string.IsNullOrEmpty(expression))
                {
                    errorMessage = Resources.ExpressionEmpty;
                    return false;
                }

                // Compile expression and evaluate for errors
                RgbMathExpressionCalculator calc = new RgbMathExpressionCalculator();
                calc.CompileExpression(expression);
            }
            catch (ExpressionCompileException e)
            {
                errorMessage = string.Format(Resources.ExpressionCompileFailue, expression);
                // Append error if any
                if (!string.IsNullOrEmpty(e.Message))
                {
                    errorMessage += StringTable.Get(16) + e.Message;
                }
                return false;
            }

            return true;
        }
    }
}
