/*
 * Converts int arrays to and from text, either as one semicolon-joined string or as a list with
 * one string per element. Both parse methods keep null and empty apart: null input gives a null
 * array, and empty text or an empty list gives a zero-length array. The first entry that
 * int.TryParse rejects stops parsing and produces a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// This class serializes objects to/from text that needs to be serialized.
    /// </summary>
    public sealed class IntArraySerializer : IArrayValueTypeSerializer<int[]>
    {
        /// <summary>
        /// Private default constructor to enforce singleton instance usage.
        /// </summary>
        private IntArraySerializer()
        {
            
        }

        /// <summary>
        /// The singleton instance of this object.
        /// </summary>
        public static readonly IntArraySerializer Instance = new IntArraySerializer();

        /// <inheritdoc />
        public string GetTextValue(int[] value)
        {
            if (value == null)
                return null;

            int[] array = value;
            if (array.Length == 0)
                return string.Empty;

            // Example: {4, -2, 7} becomes "4;-2;7". The first element is written alone so that no
            // leading separator appears.
            string result = array[0].ToString();
            for (int index = 1; index < array.Length; index++)
                result += ";" + array[index].ToString();

            return result;
        }

        /// <inheritdoc />
        public bool ParseTextValue(string textValue, bool requiresValue, int[] fallbackValue, out int[] value)
        {
            if (textValue == null)
            {
                value = null;
                return true;
            }

            if (textValue.Length == 0)
            {
                value = new int[0];
                return true;
            }

            // Every segment between separators must parse, so "1;;2" fails on the empty middle
            // segment and "5;" fails on the trailing one.
            string[] valuesString = textValue.Split(';');
            int[] valuesOut = new int[valuesString.Length];

            bool result = true;
            // The loop condition ends the scan at the first failed segment, leaving later slots
            // unparsed.
            for (int index = 0; result && index < valuesString.Length; index++)
                result = int.TryParse(valuesString[index], out valuesOut[index]);

            value = result ? valuesOut : null;
            return result;
        }

        /// <inheritdoc />
        public IList<string> GetTextValues(int[] values)
        {
            // A null array and an empty array both give an empty list, so this direction does not
            // preserve null; parsing that list back yields a zero-length array.
            if (values == null)
                return new List<string>();

            List<string> texts = new List<string>(values.Length);
            if (values.Length > 0)
            {
                for (int index = 0; index < values.Length; index++)
                    texts.Add(values[index].ToString());
            }

            return texts;
        }

        /// <inheritdoc />
        public bool ParseTextValues(IReadOnlyList<string> textValues, bool requiresValue, int[] fallbackValue, out int[] value)
        {
            if (textValues == null)
            {
                value = null;
                return true;
            }

            if (textValues.Count == 0)
            {
                value = new int[0];
                return true;
            }

            int[] valuesOut = new int[textValues.Count];
            bool result = true;
            for (int index = 0; index < textValues.Count; index++)
            {
                // Example: {"3", "x", "9"} fails at "x", breaks before "9", and returns false with
                // value null.
                result &= int.TryParse(textValues[index], out valuesOut[index]);
                if (result == false)
                    break;
            }

            value = result ? valuesOut : null;
            return result;
        }
    }
}
