using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SympholightCore.Scripting.Model
{
    /// <summary>
    /// One script of a show: its saved code, the code as last edited and the classes it declares.
    /// </summary>
    public sealed class Script
    {
        private static readonly Regex NamespaceRegex = new Regex(@"^\s*namespace\s+([\w\.]+)", RegexOptions.Multiline);
        private static readonly Regex ClassRegex = new Regex(@"\bclass\s+(\w+)");

        private string _code;

        /// <summary>
        /// Creates a script whose edited code equals its saved code.
        /// </summary>
        public Script(Guid id, string className, string code)
        {
            Id = id;
            ClassName = className ?? string.Empty;
            _code = code ?? string.Empty;
            EditedCode = _code;
        }

        /// <summary>
        /// The model that holds the script, or null while it is in none.
        /// </summary>
        internal ScriptModel Owner { get; set; }

        public Guid Id { get; }

        /// <summary>
        /// Name of the script, shown in compile messages.
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// The saved code, the one compiled into the show's assembly.
        /// </summary>
        public string Code
        {
            get { return _code; }
            set
            {
                if (_code != value)
                {
                    _code = value ?? string.Empty;
                    if (Owner != null)
                    {
                        Owner.IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// The code as edited and not yet saved; test compiles use it.
        /// </summary>
        public string EditedCode { get; set; }

        /// <summary>
        /// Full names of the classes the saved code declares, in the order they appear.
        /// </summary>
        public string[] ClassNames
        {
            get
            {
                Match namespaceMatch = NamespaceRegex.Match(_code);
                string prefix = namespaceMatch.Success ? namespaceMatch.Groups[1].Value + "." : string.Empty;
                return ClassRegex.Matches(_code).Cast<Match>().Select(m => prefix + m.Groups[1].Value).Distinct().ToArray();
            }
        }

        /// <summary>
        /// The classes of this script that the show's compiled assembly offers for running.
        /// </summary>
        public IReadOnlyCollection<string> ExecutableClassNames
        {
            get
            {
                if (Owner == null)
                {
                    return new string[0];
                }

                IReadOnlyCollection<string> executable = Owner.GetExecutableScriptClasses();
                return ClassNames.Where(executable.Contains).ToArray();
            }
        }

        /// <summary>
        /// Takes the edited code as the saved code.
        /// </summary>
        public void Save()
        {
            Code = EditedCode;
        }
    }
}
