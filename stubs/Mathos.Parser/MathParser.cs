// Stand-in for the Mathos.Parser library (not served as a package). Only the members that
// SympholightCore calls: the constructor, LocalVariables, LocalFunctions, OperatorList, GetTokens,
// Parse and ProgrammaticallyParse. The expression is compiled and evaluated by Flee; the predefined
// functions are those of System.Math, the predefined variables pi and e.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Flee.PublicTypes;

namespace Mathos.Parser
{
    /// <summary>
    /// Parses and evaluates mathematical expressions with variables.
    /// </summary>
    public class MathParser
    {
        private readonly CultureInfo _cultureInfo;
        private readonly Dictionary<string, IDynamicExpression> _compiled = new Dictionary<string, IDynamicExpression>();
        private ExpressionContext _context;
        private string _contextVariables;

        /// <summary>
        /// Creates a parser.
        /// </summary>
        /// <param name="loadPreDefinedFunctions">Loads the functions of System.Math.</param>
        /// <param name="loadPreDefinedOperators">Loads the operators + - * / % ^ and the comparisons.</param>
        /// <param name="loadPreDefinedVariables">Loads pi and e.</param>
        /// <param name="cultureInfo">The culture numbers are read in; invariant when <c>null</c>.</param>
        public MathParser(bool loadPreDefinedFunctions = true, bool loadPreDefinedOperators = true, bool loadPreDefinedVariables = true, CultureInfo cultureInfo = null)
        {
            _cultureInfo = cultureInfo ?? CultureInfo.InvariantCulture;
            LocalFunctions = new Dictionary<string, Func<double[], double>>(StringComparer.OrdinalIgnoreCase);
            LocalVariables = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            OperatorList = new List<string>();

            if (loadPreDefinedOperators)
            {
                OperatorList.AddRange(new[] { "%", "^", "/", "*", "-", "+", ">=", "<=", "<>", "!=", "==", ">", "<", "=" });
            }

            if (loadPreDefinedFunctions)
            {
                foreach (var method in MathFunctions)
                {
                    var function = method;
                    LocalFunctions[function.Name] = x => (double)Convert.ChangeType(function.Invoke(null, x.Cast<object>().ToArray()), typeof(double), CultureInfo.InvariantCulture);
                }
            }

            if (loadPreDefinedVariables)
            {
                LocalVariables["pi"] = Math.PI;
                LocalVariables["e"] = Math.E;
            }
        }

        /// <summary>
        /// The functions of System.Math that take and return doubles only.
        /// </summary>
        private static readonly System.Reflection.MethodInfo[] MathFunctions = typeof(Math).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .Where(m => m.ReturnType == typeof(double) && m.GetParameters().Length > 0 && m.GetParameters().All(p => p.ParameterType == typeof(double)))
            .GroupBy(m => m.Name).Select(g => g.First()).ToArray();

        /// <summary>
        /// The functions known to the parser, by name.
        /// </summary>
        public Dictionary<string, Func<double[], double>> LocalFunctions { get; }

        /// <summary>
        /// The variables known to the parser, by name.
        /// </summary>
        public Dictionary<string, double> LocalVariables { get; }

        /// <summary>
        /// The operators known to the parser.
        /// </summary>
        public List<string> OperatorList { get; }

        /// <summary>
        /// Splits an expression into its tokens: names, numbers, operators, brackets and commas.
        /// </summary>
        public List<string> GetTokens(string mathExpression)
        {
            var tokens = new List<string>();
            if (string.IsNullOrEmpty(mathExpression))
            {
                return tokens;
            }

            var decimalSeparator = _cultureInfo.NumberFormat.NumberDecimalSeparator[0];
            var i = 0;
            while (i < mathExpression.Length)
            {
                var ch = mathExpression[i];
                if (char.IsWhiteSpace(ch))
                {
                    i++;
                    continue;
                }

                var start = i;
                if (char.IsLetter(ch) || ch == '_')
                {
                    while (i < mathExpression.Length && (char.IsLetterOrDigit(mathExpression[i]) || mathExpression[i] == '_'))
                    {
                        i++;
                    }
                }
                else if (char.IsDigit(ch) || ch == decimalSeparator)
                {
                    while (i < mathExpression.Length && (char.IsDigit(mathExpression[i]) || mathExpression[i] == decimalSeparator))
                    {
                        i++;
                    }
                    // Exponent notation such as 1.5E-3
                    if (i + 1 < mathExpression.Length && (mathExpression[i] == 'e' || mathExpression[i] == 'E')
                        && (char.IsDigit(mathExpression[i + 1])
                            || ((mathExpression[i + 1] == '-' || mathExpression[i + 1] == '+') && i + 2 < mathExpression.Length && char.IsDigit(mathExpression[i + 2]))))
                    {
                        i += 2;
                        while (i < mathExpression.Length && char.IsDigit(mathExpression[i]))
                        {
                            i++;
                        }
                    }
                }
                else if (i + 1 < mathExpression.Length && OperatorList.Contains(mathExpression.Substring(i, 2)))
                {
                    i += 2;
                }
                else
                {
                    i++;
                }

                tokens.Add(mathExpression.Substring(start, i - start));
            }

            return tokens;
        }

        /// <summary>
        /// Evaluates an expression.
        /// </summary>
        public double Parse(string mathExpression)
        {
            return Evaluate(GetTokens(mathExpression));
        }

        /// <summary>
        /// Evaluates an expression written by a user.
        /// </summary>
        public double ProgrammaticallyParse(string mathExpression)
        {
            return Parse(mathExpression);
        }

        private double Evaluate(List<string> tokens)
        {
            if (tokens.Count == 0)
            {
                throw new ArgumentException("The expression is empty.");
            }

            var expression = ToFleeExpression(tokens);
            var context = GetContext();
            foreach (var variable in LocalVariables)
            {
                context.Variables[variable.Key] = variable.Value;
            }

            if (!_compiled.TryGetValue(expression, out var compiled))
            {
                try
                {
                    compiled = context.CompileDynamic(expression);
                }
                catch (ExpressionCompileException ex)
                {
                    throw new ArgumentException(ex.Message, ex);
                }
                _compiled[expression] = compiled;
            }

            var result = compiled.Evaluate();
            if (result is bool flag)
            {
                return flag ? 1.0 : 0.0;
            }
            return Convert.ToDouble(result, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One Flee context per set of variable names, because Flee binds names when compiling.
        /// </summary>
        private ExpressionContext GetContext()
        {
            var names = string.Join(",", LocalVariables.Keys.Select(k => k.ToLowerInvariant()).OrderBy(k => k, StringComparer.Ordinal));
            if (_context == null || names != _contextVariables)
            {
                _context = new ExpressionContext();
                _context.Options.IntegersAsDoubles = true;
                _context.Options.CaseSensitive = false;
                _context.Imports.AddType(typeof(Math));
                _contextVariables = names;
                _compiled.Clear();
            }
            return _context;
        }

        private string ToFleeExpression(List<string> tokens)
        {
            var builder = new StringBuilder();
            foreach (var token in tokens)
            {
                string part;
                switch (token)
                {
                    case "==":
                        part = "=";
                        break;
                    case "!=":
                        part = "<>";
                        break;
                    default:
                        part = IsNumber(token)
                            ? double.Parse(token, NumberStyles.Float, _cultureInfo).ToString("R", CultureInfo.InvariantCulture)
                            : token;
                        break;
                }
                builder.Append(part).Append(' ');
            }
            return builder.ToString();
        }

        private bool IsNumber(string token)
        {
            return token.Length > 0 && (char.IsDigit(token[0]) || (token.Length > 1 && token[0] == _cultureInfo.NumberFormat.NumberDecimalSeparator[0]));
        }
    }
}
