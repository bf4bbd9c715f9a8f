/*
 * Converts between nested memory-bank dictionaries (bank id, then address to data byte) and a text
 * script of the form "id{addr:data,addr:data};id{...}". For example, "1{3:10,4:20};2{}" yields
 * bank 1 with 3→10 and 4→20, plus an empty bank 2. The parser first strips "//" line comments
 * through RemoveComments, then splits on ';', '{', ',' and ':'. The writer emits the same layout
 * without comments or whitespace.
 */
namespace Torverex.Dali
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public static class DaliMemoryBanksScriptEnDeCoder
    {
        /// <summary>
        /// Returns false on any malformed input, including a null script, because RemoveComments is
        /// called inside the try. memoryBanks then keeps whatever banks were parsed before the
        /// failure. Bank ids must be 1..254 and addresses 3..254. A duplicate bank id makes
        /// Dictionary.Add throw, which returns false. A repeated address within a bank keeps its
        /// last value.
        /// </summary>
        public static bool ScriptToMemoryBanks(string script, out Dictionary<byte, Dictionary<byte, byte>> memoryBanks)
        {
            memoryBanks = new Dictionary<byte, Dictionary<byte, byte>>();
            try
            {
                script = RemoveComments(script);
                var script2 = script.Split(new[]
                {
                    ';'
                }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var singleMemoryBankScript in script2)
                {
                    var script3 = singleMemoryBankScript.Trim();
                    var curlyBracket = script3.IndexOf('{', 0);
                    // A segment with no '{' is rejected unless it is blank after trimming.
                    if (curlyBracket <= -1)
                    {
                        if (script3.Length > 0)
                        {
                            return false;
                        }

                        continue;
                    }

                    // Convert.ToByte throws on non-numeric text or values above 255. The catch
                    // turns that into a false result. Surrounding whitespace is accepted.
                    var id = Convert.ToByte(script3.Substring(0, curlyBracket));
                    if (id < 1 || id >= 255)
                    {
                        return false;
                    }

                    var dict = new Dictionary<byte, byte>();
                    memoryBanks.Add(id, dict);
                    var index = script3.IndexOf('}', curlyBracket + 1);
                    // A missing '}' leaves the bank registered but empty. Any text after the '}'
                    // is ignored.
                    if (index <= curlyBracket)
                    {
                        continue;
                    }

                    // Turns the position of '}' into the length of the inner text. For "1{3:10}",
                    // '{' is at 1 and '}' is at 6, so the length is 6 − 2 = 4, giving "3:10".
                    index -= curlyBracket + 1;
                    var script4 = script3.Substring(curlyBracket + 1, index);
                    var script5 = script4.Split(new[]
                    {
                        ','
                    }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var scriptBankValue in script5)
                    {
                        var script6 = scriptBankValue.Split(new[]
                        {
                            ':'
                        }, StringSplitOptions.RemoveEmptyEntries);
                        // An entry with a missing value or extra colons fails the whole parse.
                        if (script6.Length != 2)
                        {
                            return false;
                        }

                        var memoryAddress = Convert.ToByte(script6[0]);
                        if (memoryAddress < 3 || memoryAddress >= 255)
                        {
                            return false;
                        }

                        var data = Convert.ToByte(script6[1]);
                        dict[memoryAddress] = data;
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits on '\n', dropping empty lines. Each line is trimmed, which also removes '\r', and
        /// cut at its first "//". A line that was only a comment stays as an empty string in the
        /// joined result. A null script throws.
        /// </summary>
        public static string RemoveComments(string script)
        {
            var lines = script.Split(new[]
            {
                '\n'
            }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < lines.Length; ++i)
            {
                var scriptLine = lines[i].Trim();
                const string doubleSlash = "//";
                var pos = scriptLine.IndexOf(doubleSlash, StringComparison.Ordinal);
                if (pos >= 0)
                {
                    scriptLine = pos == 0 ? string.Empty : scriptLine.Substring(0, pos);
                }

                lines[i] = scriptLine;
            }

            return string.Join("\n", lines);
        }

        /// <summary>
        /// Writes banks in the dictionary's enumeration order, with ';' only between banks and ','
        /// only between pairs, tracked by counting against each bank's Count. An empty dictionary
        /// gives "". A bank with no entries gives "id{}". Ranges are not checked, so the output may
        /// contain ids or addresses that ScriptToMemoryBanks rejects.
        /// </summary>
        public static string MemoryBanksToScript(Dictionary<byte, Dictionary<byte, byte>> memoryBanks)
        {
            var builder = new StringBuilder(10000);
            var first = true;
            foreach (var memoryBank in memoryBanks)
            {
                if (!first)
                {
                    builder.Append(';');
                }

                builder.Append(memoryBank.Key);
                builder.Append('{');
                var i = 0;
                foreach (var memoryBankValuePair in memoryBank.Value)
                {
                    ++i;
                    builder.Append(memoryBankValuePair.Key);
                    builder.Append(':');
                    builder.Append(memoryBankValuePair.Value);
                    if (i < memoryBank.Value.Values.Count)
                    {
                        builder.Append(',');
                    }
                }

                builder.Append('}');
                first = false;
            }

            return builder.ToString();
        }
    }
}
