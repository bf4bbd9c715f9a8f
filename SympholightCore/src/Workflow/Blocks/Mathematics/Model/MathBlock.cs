/*
 * Defines the formula block type, which has a result port and a formula string property that
 * defaults to "x0+x1". It also provides formula checking with a Mathos parser. Variable extraction
 * tokenizes the formula, keeps brackets balanced, and returns every token that is not a function,
 * operator, known variable, bracket, in-bracket comma or number. Validation binds each found
 * variable to 0.0 and then does a trial parse.
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    using Mathos.Parser;

    using SympholightCore.Properties;
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.DataTypes;
    using SympholightCore.Workflow.Model.Descriptors;

    internal static class MathBlock
    {
        /// <summary>
        /// Anchored only at the start, so any token beginning with a number, optionally negative or
        /// decimal, counts as a constant.
        /// </summary>
        private static readonly Regex _constRegex = new Regex("^-?[0-9]+(\\.[0-9]+)?");

        public static readonly IBlockType Type;
        public static readonly DoublePortDescriptor ResultOutPort;
        public static readonly StringBlockPropertyDescriptor Formula;

        static MathBlock()
        {
            ResultOutPort = new DoublePortDescriptor("Result", "Result", PortDirection.Out);

            Formula = new StringBlockPropertyDescriptor("Formula", "Formula", "x0+x1", WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The formula to execute. e.g. (x0+x1)/(x2+0.00001)*sin(x0)" + System.Environment.NewLine + "Available function: abs, cos, cosh, arccos, sin, sinh, arcsin, tan, tanh, arctan, sqrt, rem, root, pow, exp, log, round, truncate, floor, ceiling, sign");

            var blockPorts = new IPortDescriptor[] { ResultOutPort };
            var blockProperties = new BlockPropertyDescriptor[] { Formula };

            Type = new EventTriggeredBlockType(
                "MathBlock",
                "Math Formula",
                true,
                blockPorts,
                blockProperties);

            // Added after Type is built, so every change to the formula is checked by
            // ValidateFormula.
            Formula.AddAttributes(new BlockPropertyValueValidationAttribute(ValidateFormula));
        }

        /// <summary>
        /// Adapts the attribute's object signature. A non-string value becomes null and fails as an
        /// empty expression.
        /// </summary>
        private static bool ValidateFormula(object value, out string message)
        {
            return ValidateFormula(value as string, out message);
        }


        /// <summary>
        /// Example: "sin(x0)+2" gives {x0}, because sin is a function, + an operator, 2 a constant
        /// and the brackets are only counted. It throws when brackets do not balance.
        /// </summary>
        public static HashSet<string> ValidateFormulaAndExtractVariables(string newValue, MathParser parser)
        {
            var tokens = parser.GetTokens(newValue);
            
            var variables = new HashSet<string>();

            int bracketLevel = 0;
            foreach (var token in tokens)
            {
                if (parser.LocalFunctions.ContainsKey(token) || parser.OperatorList.Contains(token) || parser.LocalVariables.ContainsKey(token))
                {
                    continue;
                }

                if (token == "(")
                {
                    bracketLevel++;
                    continue;
                }

                if (token == ")")
                {
                    bracketLevel--;
                    // A closing bracket without a matching opening bracket fails at once, without
                    // waiting for the end.
                    if (bracketLevel < 0)
                    {
                        throw new ArgumentException("Opening and closing parenthesis do not match.");
                    }
                    continue;
                }

                // Commas are skipped only as argument separators inside brackets. A comma at the
                // top level falls through and is added as a variable.
                if (token == "," && bracketLevel > 0)
                {
                    continue;
                }

                if (_constRegex.IsMatch(token))
                {
                    continue;
                }

                variables.Add(token);
            }

            // Catches opening brackets that are never closed.
            if (bracketLevel != 0)
            {
                throw new ArgumentException("Opening and closing parenthesis do not match.");
            }

            return variables;
        }

        /// <summary>
        /// Fails on null or empty input. Otherwise it extracts the variables, sets each to 0.0 so
        /// that unknown names do not stop the parse, and parses. Any exception becomes a message
        /// naming the expression, with the exception text appended when it has any.
        /// </summary>
        private static bool ValidateFormula(string expression, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(expression))
                {
                    errorMessage = Resources.ExpressionEmpty;
                    return false;
                }

                // A new parser per call keeps variables from earlier formulas out of this check.
                var parser = new MathParser(true, true, true, null);

                var variables = ValidateFormulaAndExtractVariables(expression, parser);
                foreach (var variable in variables)
                {
                    parser.LocalVariables[variable] = 0.0;
                }

                parser.Parse(expression);
            }
            catch (System.Exception exception)
            {
                errorMessage = string.Format(Resources.ExpressionParseFailue, expression);
                if (!string.IsNullOrEmpty(exception.Message))
                {
                    errorMessage += " " + exception.Message;
                }
                return false;
            }

            return true;
        }
    }
}
