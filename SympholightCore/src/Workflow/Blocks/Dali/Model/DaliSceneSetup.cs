/*
 * Holds one DALI scene's settings for XML serialization and checks its formula whenever a new one
 * is assigned. Setting Formula splits it into tokens with a Mathos MathParser and checks the
 * parentheses and token names against DaliGroupBlock's regexes. It then trial-parses the formula
 * with every variable bound to 1.0. Finally it rebuilds FormulaVariables from the variable names
 * found and stores the error kind, which drives HasFormulaError and its change notification.
 * Runtime-only members are XmlIgnore, so only the attribute properties round-trip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Mathos.Parser;
using Newtonsoft.Json;
using SympholightCore.Workflow.Engine;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    [Serializable]
    public class DaliSceneSetup : INotifyPropertyChanged
    {
        public static readonly string DefaultSceneName = "Scene";

        private string _formula = string.Empty;

        private FormulaErrorType _formulaError;

        private bool _hasFormulaError;

        private Dictionary<string, Tuple<RuntimeDataPort, RuntimeBlockProperty>> _formulaVariables =
            new Dictionary<string, Tuple<RuntimeDataPort, RuntimeBlockProperty>>();

        public DaliSceneSetup()
        {
            SceneNo = "";
            DisplayName = "";
            Enabled = false;
            // "" equals the initial _formula, so the setter returns early here: nothing is
            // validated and FormulaError stays NoError.
            Formula = "";
            RampGradient = 1.0;
            ValueControlMode = DaliTargetValueControlMode.Direct;

            FormulaVariables = new Dictionary<string, Tuple<RuntimeDataPort, RuntimeBlockProperty>>();
        }

        public DaliSceneSetup(string sceneNo, string displayName, bool enabled, string formula, double rampGradient,
            DaliTargetValueControlMode valueControlMode)
        {
            SceneNo = sceneNo;
            DisplayName = displayName;
            Enabled = enabled;
            Formula = formula;
            RampGradient = rampGradient;
            ValueControlMode = valueControlMode;

            // Runs after the Formula assignment, so this new empty dictionary replaces the one the
            // Formula setter just filled.
            FormulaVariables = new Dictionary<string, Tuple<RuntimeDataPort, RuntimeBlockProperty>>();
        }

        [XmlIgnore]
        public FormulaErrorType FormulaError
        {
            get => _formulaError;

            set
            {
                _formulaError = value;
                // The notification is raised only through HasFormulaError, and only when it flips,
                // not on every change of error kind.
                HasFormulaError = _formulaError != FormulaErrorType.NoError;
            }
        }

        [XmlIgnore]
        public bool HasFormulaError
        {
            get => _hasFormulaError;
            set
            {
                if (_hasFormulaError == value)
                {
                    return;
                }

                _hasFormulaError = value;
                OnPropertyChanged();
            }
        }

        [XmlAttribute(nameof(SceneNo))]
        public string SceneNo { get; set; }

        [XmlAttribute(nameof(DisplayName))]
        public string DisplayName { get; set; }

        [XmlAttribute(nameof(Formula))]
        public string Formula
        {
            get => _formula;

            set
            {
                // Assigning the same text again neither revalidates it nor resets the error state.
                if (_formula == value)
                {
                    return;
                }

                _formula = value;
                // A fresh parser per assignment means no local variables carry over; with any
                // error the returned set is empty, so FormulaVariables ends up cleared.
                SetFormulaVariables(ValidateFormulaAndExtractVariables(value, new MathParser(), out var error,
                    parseFormula: true));
                FormulaError = error;
            }
        }

        [XmlAttribute(nameof(Enabled))]
        public bool Enabled { get; set; }

        [XmlAttribute(nameof(RampGradient))]
        public double RampGradient { get; set; }

        [XmlAttribute(nameof(ValueControlMode))]
        public DaliTargetValueControlMode ValueControlMode { get; set; }

        [XmlIgnore]
        public Dictionary<string, Tuple<RuntimeDataPort, RuntimeBlockProperty>> FormulaVariables
        {
            get => _formulaVariables;
            set => _formulaVariables = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetFormulaVariables(HashSet<string> variables)
        {
            // Every name found is entered with a null value.
            FormulaVariables.Clear();

            foreach (var key in variables)
            {
                // Any exception from Add is swallowed.
                try
                {
                    FormulaVariables.Add(key, null);
                }
                catch
                {
                }
            }
        }

        public static DaliSceneSetup CreateDefaultDaliSceneSetup(int sceneNo)
        {
            // For sceneNo 3 this gives SceneNo "3", DisplayName "Scene 3", disabled, formula
            // "x1*1.0", gradient 1.0 and Direct mode.
            return new DaliSceneSetup(sceneNo.ToString(), DefaultSceneName + " " + sceneNo, false, "x1*1.0", 1.0,
                DaliTargetValueControlMode.Direct);
        }

        public static HashSet<string> ValidateFormulaAndExtractVariables(string newValue, MathParser parser,
            out FormulaErrorType formulaError, bool parseFormula = false)
        {
            formulaError = FormulaErrorType.NoError;
            var tokens = parser.GetTokens(newValue);
            var variables = new HashSet<string>();
            var parenthesisCount = 0;
            foreach (var token in tokens)
            {
                // Functions, operators and variables the parser already knows are skipped before
                // any other check.
                if (parser.LocalFunctions.ContainsKey(token) || parser.OperatorList.Contains(token) ||
                    parser.LocalVariables.ContainsKey(token))
                {
                    continue;
                }

                if (token == "(")
                {
                    parenthesisCount++;
                }
                else if (token == ")")
                {
                    // For ")(", the count drops to -1 on the first token, so the scan stops with
                    // ParenthesisError.
                    parenthesisCount--;
                    if (parenthesisCount >= 0)
                    {
                        continue;
                    }

                    formulaError = FormulaErrorType.ParenthesisError;
                    break;
                }
                else if (DaliGroupBlock.ConstRegex.IsMatch(token))
                {
                }
                else if (DaliGroupBlock.VariableRegex.IsMatch(token))
                {
                    // Tokens matching ConstRegex are accepted without being recorded. Tokens
                    // matching VariableRegex are collected, and a token matching neither is a
                    // VariableNameError that stops the scan.
                    variables.Add(token);
                }
                else
                {
                    formulaError = FormulaErrorType.VariableNameError;
                    break;
                }
            }

            // This also catches unclosed input such as "(x1", which ends at 1. It overrides a
            // VariableNameError if the scan stopped with the count nonzero.
            if (parenthesisCount != 0)
            {
                formulaError = FormulaErrorType.ParenthesisError;
            }

            // The trial parse runs even after a token error, and any exception overwrites the
            // earlier error kind with CalculationError.
            if (parseFormula)
            {
                try
                {
                    foreach (var variable in variables)
                    {
                        parser.LocalVariables[variable] = 1.0;
                    }

                    parser.ProgrammaticallyParse(newValue);
                }
                catch (Exception)
                {
                    formulaError = FormulaErrorType.CalculationError;
                }
                finally
                {
                    // This removes every local variable from the supplied parser, including ones
                    // the caller had placed there.
                    parser.LocalVariables.Clear();
                }
            }

            // A caller only ever receives variables for a formula that passed every check.
            if (formulaError != FormulaErrorType.NoError)
            {
                variables.Clear();
            }

            return variables;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, here "HasFormulaError".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// NoError is the default value, so a new instance reports no error until a formula is
        /// validated.
        /// </summary>
        public enum FormulaErrorType
        {
            NoError,
            ParenthesisError,
            VariableNameError,
            CalculationError
        }
    }
}
