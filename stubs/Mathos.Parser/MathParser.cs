// Stand-in for the Mathos.Parser library (not served as a package). Only the members that
// SympholightCore calls: the constructor, LocalVariables, LocalFunctions, OperatorList, GetTokens,
// Parse and ProgrammaticallyParse. Like the original, names are case-insensitive, ':' divides,
// '^' raises to a power and comparisons give 1 or 0; the expression itself is compiled and
// evaluated by Flee, with integer literals read as doubles.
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
        private static readonly Regex CommentRegex = new Regex(@"#\{.*?\}#|#[^\r\n]*", RegexOptions.Singleline | RegexOptions.Compiled);

        private readonly CultureInfo _cultureInfo;
        private readonly Dictionary<string, IDynamicExpression> _compiled = new Dictionary<string, IDynamicExpression>();
        private ExpressionContext _context;
        private string _contextVariables;

        /// <summary>
        /// Creates a parser.
        /// </summary>
        /// <param name="loadPreDefinedFunctions">Loads abs, sin, cos, sqrt, pow, log, round and the other predefined functions.</param>
        /// <param name="loadPreDefinedOperators">Loads the operators + - * / : % ^ and the comparisons.</param>
        /// <param name="loadPreDefinedVariables">Loads pi, tao, e and phi.</param>
        /// <param name="cultureInfo">The culture numbers are read in; invariant when <c>null</c>.</param>
        public MathParser(bool loadPreDefinedFunctions = true, bool loadPreDefinedOperators = true, bool loadPreDefinedVariables = true, CultureInfo cultureInfo = null)
        {
            _cultureInfo = cultureInfo ?? CultureInfo.InvariantCulture;
            LocalFunctions = new Dictionary<string, Func<double[], double>>(StringComparer.OrdinalIgnoreCase);
            LocalVariables = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            OperatorList = new List<string>();

            if (loadPreDefinedOperators)
            {
                OperatorList.AddRange(new[] { "%", "^", ":", "/", "*", "-", "+", ">=", "<=", "<>", "!=", "==", ">", "<", "=" });
            }

            if (loadPreDefinedFunctions)
            {
                LocalFunctions["abs"] = x => Math.Abs(x[0]);
                LocalFunctions["cos"] = x => Math.Cos(x[0]);
                LocalFunctions["cosh"] = x => Math.Cosh(x[0]);
                LocalFunctions["arccos"] = x => Math.Acos(x[0]);
                LocalFunctions["sin"] = x => Math.Sin(x[0]);
                LocalFunctions["sinh"] = x => Math.Sinh(x[0]);
                LocalFunctions["arcsin"] = x => Math.Asin(x[0]);
                LocalFunctions["tan"] = x => Math.Tan(x[0]);
                LocalFunctions["tanh"] = x => Math.Tanh(x[0]);
                LocalFunctions["arctan"] = x => Math.Atan(x[0]);
                LocalFunctions["sqrt"] = x => Math.Sqrt(x[0]);
                LocalFunctions["pow"] = x => Math.Pow(x[0], x[1]);
                LocalFunctions["root"] = x => Math.Pow(x[0], 1.0 / x[1]);
                LocalFunctions["rem"] = x => Math.IEEERemainder(x[0], x[1]);
                LocalFunctions["exp"] = x => Math.Exp(x[0]);
                LocalFunctions["log"] = x => x.Length == 1 ? Math.Log10(x[0]) : Math.Log(x[0], x[1]);
                LocalFunctions["ln"] = x => Math.Log(x[0]);
                LocalFunctions["round"] = x => Math.Round(x[0]);
                LocalFunctions["truncate"] = x => Math.Truncate(x[0]);
                LocalFunctions["floor"] = x => Math.Floor(x[0]);
                LocalFunctions["ceiling"] = x => Math.Ceiling(x[0]);
                LocalFunctions["sign"] = x => Math.Sign(x[0]);
                LocalFunctions["min"] = x => x.Min();
                LocalFunctions["max"] = x => x.Max();
            }

            if (loadPreDefinedVariables)
            {
                LocalVariables["pi"] = Math.PI;
                LocalVariables["tao"] = 2 * Math.PI;
                LocalVariables["e"] = Math.E;
                LocalVariables["phi"] = (1 + Math.Sqrt(5)) / 2;
            }
        }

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
        /// Evaluates an expression written by a user: comments (<c>#...</c> and <c>#{...}#</c>) are
        /// dropped and a number directly followed by a name or bracket is multiplied with it.
        /// </summary>
        public double ProgrammaticallyParse(string mathExpression, bool correctExpression = true, bool identifyComments = true)
        {
            if (identifyComments && mathExpression != null)
            {
                mathExpression = CommentRegex.Replace(mathExpression, string.Empty);
            }

            var tokens = GetTokens(mathExpression);
            if (correctExpression)
            {
                for (var i = tokens.Count - 1; i > 0; i--)
                {
                    if (IsNumber(tokens[i - 1]) && (IsName(tokens[i]) || tokens[i] == "("))
                    {
                        tokens.Insert(i, "*");
                    }
                }
            }

            return Evaluate(tokens);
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
                _context.Imports.AddType(typeof(Functions));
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
                    case ":":
                        part = "/";
                        break;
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

        private static bool IsName(string token)
        {
            return token.Length > 0 && (char.IsLetter(token[0]) || token[0] == '_');
        }

        /// <summary>
        /// The predefined functions as Flee sees them.
        /// </summary>
        public static class Functions
        {
            public static double Abs(double x) => Math.Abs(x);
            public static double Cos(double x) => Math.Cos(x);
            public static double Cosh(double x) => Math.Cosh(x);
            public static double ArcCos(double x) => Math.Acos(x);
            public static double Sin(double x) => Math.Sin(x);
            public static double Sinh(double x) => Math.Sinh(x);
            public static double ArcSin(double x) => Math.Asin(x);
            public static double Tan(double x) => Math.Tan(x);
            public static double Tanh(double x) => Math.Tanh(x);
            public static double ArcTan(double x) => Math.Atan(x);
            public static double Sqrt(double x) => Math.Sqrt(x);
            public static double Pow(double x, double y) => Math.Pow(x, y);
            public static double Root(double x, double y) => Math.Pow(x, 1.0 / y);
            public static double Rem(double x, double y) => Math.IEEERemainder(x, y);
            public static double Exp(double x) => Math.Exp(x);
            public static double Log(double x) => Math.Log10(x);
            public static double Log(double x, double newBase) => Math.Log(x, newBase);
            public static double Ln(double x) => Math.Log(x);
            public static double Round(double x) => Math.Round(x);
            public static double Truncate(double x) => Math.Truncate(x);
            public static double Floor(double x) => Math.Floor(x);
            public static double Ceiling(double x) => Math.Ceiling(x);
            public static double Sign(double x) => Math.Sign(x);
            public static double Min(double x, double y) => Math.Min(x, y);
            public static double Max(double x, double y) => Math.Max(x, y);
        }
    }
}
