namespace Torverex.Base.Utils
{
    public static class ParseStringUtility
    {
        /// <summary>Parses the number.</summary>
        /// <param name="text">The text.</param>
        /// <param name="result">The result.</param>
        /// <returns>
        ///   <c>true</c> if a number was parsed from the text; otherwise, <c>false</c>.
        /// </returns>
        public static bool ParseNumber(string text, out long result)
        {
            // Only the last run of digits counts: "ab12cd34" gives 34.
            string parsedText = string.Empty;
            result = 0;
            bool digitFound = false;

            // Start from last char in text and work back to front until no more digits
            for (int i = text.Length - 1; i >= 0; i--)
            {
                // Parse only if character is digit
                if (char.IsDigit(text[i]))
                {
                    // Add digit to front of existing parsed text (as there may already be other digits in it)
                    parsedText = parsedText.Insert(0, text[i].ToString());
                    // Non-digits after the last run are skipped until the first digit is found.
                    digitFound = true;
                }
                else
                {
                    // We've reached the end of the digits, so break out
                    if (digitFound)
                        break;
                }
            }

            // Check that parsed text is really only digits and return that value
            if (parsedText.Length > 0 && long.TryParse(parsedText, out result))
                return true;
            else
                return false;
        }

        /// <summary>Parses the int fast.</summary>
        /// <param name="value">The value.</param>
        /// <param name="number">The number.</param>
        /// <returns></returns>
        public static bool ParseIntFast(string value, out int number)
        {
            // Every digit in the string counts, wherever it is: "a1b2" gives 12; a minus sign is
            // ignored.
            bool result = false;
            number = 0;

            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsDigit(value[i])) continue;
                result = true;
                // There is no overflow check, so long digit runs wrap around.
                number = number * 10 + (value[i] - '0');
            }
            return result;
        }

    }
}
