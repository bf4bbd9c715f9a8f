/*
 * List of DALI scene setups that serializes to XML encoded as Base64 and back; loading always
 * rebuilds it to 16 entries. Serialize and CompareTo both go through SerializeList, so two lists
 * compare by the ordinal order of their encoded text. The string constructor decodes and
 * deserializes the text, then pads missing or null entries with defaults by index. A static helper
 * validates each enabled setup's formula, stores the variables on that setup and collects the
 * variables of valid formulas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Torverex.Base.Utils;

using Mathos.Parser;

using JetBrains.Annotations;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    [Serializable]
    public class DaliSceneSetupList : List<DaliSceneSetup>, ISerializableData
    {
        public static readonly DaliSceneSetupList Empty = new();

        public DaliSceneSetupList()
        {
        }

        /// <summary>
        /// The text must be Base64 of XML written by SerializeList; the resulting list always has
        /// 16 entries.
        /// </summary>
        public DaliSceneSetupList(string serializedData)
        {
            CreateSceneSetupList(serializedData);
        }

        #region ISerializableData Members

        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException when obj is another type. A null obj makes
            // compareWith null, and the call on it throws NullReferenceException.
            DaliSceneSetupList compareWith = (DaliSceneSetupList)obj;
            return string.Compare(this.SerializeList(), compareWith.SerializeList(), StringComparison.Ordinal);
        }

        #endregion

        public override string ToString()
        {
            return nameof(DaliSceneSetupList);
        }

        public string Serialize()
        {
            return this.SerializeList();
        }

        /// <summary>
        /// A null list gives an empty set. Disabled setups are skipped and keep whatever variables
        /// they held. Setups with formula errors still get their variables stored but add none to
        /// the result.
        /// </summary>
        public static HashSet<string> ValidateFormulasAndExtractVariables(DaliSceneSetupList sceneSetups)
        {
            HashSet<string> allVariables = new();
            if (sceneSetups == null)
            {
                return allVariables;
            }

            // One parser is reused for every formula in the list.
            MathParser parser = new();
            foreach (DaliSceneSetup sceneSetup in sceneSetups)
            {
                if (sceneSetup.Enabled)
                {
                    HashSet<string> variables = DaliSceneSetup.ValidateFormulaAndExtractVariables(sceneSetup.Formula, parser, out var result);
                    sceneSetup.SetFormulaVariables(variables);
                    if (result == DaliSceneSetup.FormulaErrorType.NoError)
                    {
                        foreach (string variable in variables)
                        {
                            if (!allVariables.Contains(variable))
                            {
                                allVariables.Add(variable);
                            }
                        }
                    }
                }
            }
            return allVariables;
        }

        [NotNull]
        internal static DaliSceneSetupList CreateDefaultDaliSceneSetupList()
        {
            var result = new DaliSceneSetupList();
            // Entries are indexed 0 to 15, and each is built by CreateDefaultDaliSceneSetup with
            // its own index.
            for (int i = 0; i < 16; i++)
            {
                result.Add(DaliSceneSetup.CreateDefaultDaliSceneSetup(i));
            }
            return result;
        }

        private string SerializeList()
        {
            StringWriter stringWriter = new();
            XmlSerializer xmlSerializer = new(typeof(DaliSceneSetupList));
            xmlSerializer.Serialize(stringWriter, this);
            // The XML text is encoded as UTF-8 bytes and then as Base64.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(stringWriter.ToString()));
        }

        private void CreateSceneSetupList(string xmlBase64)
        {
            // A null argument is treated as empty; text that is not valid Base64 throws
            // FormatException.
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(xmlBase64 ?? string.Empty));
            StringReader stringReader = new(xml);
            DaliSceneSetupList data = new();
            // CheckCharacters is false so that characters XML does not allow can still be read.
            // Empty text leaves the list empty, so all 16 entries get their defaults below.
            if (xml.Length > 0)
            {
                using (XmlReader reader = XmlReader.Create(stringReader, new XmlReaderSettings { CheckCharacters = false }))
                {
                    XmlSerializer xmlSerializer = new(typeof(DaliSceneSetupList));
                    data = (DaliSceneSetupList)xmlSerializer.Deserialize(reader);
                }
            }
            // Clearing and refilling leaves exactly 16 entries. Stored entries beyond index 15 are
            // dropped, and data with 3 entries gives those 3 followed by defaults for indices 3 to
            // 15.
            this.Clear();
            for (int i = 0; i < 16; i++)
            {
                var setup = data.Count > i ? data[i] : null;
                // A null deserialized entry is replaced by the default for its index.
                setup ??= DaliSceneSetup.CreateDefaultDaliSceneSetup(i);
                this.Add(setup);
            }
        }
    }
}
