/*
 * Converts camel or Pascal case to lower snake case by inserting an underscore between each
 * lowercase-uppercase pair, so "MyValue" becomes "my_value".
 */
using System.Text.RegularExpressions;

namespace Torverex.DistributedData.NetCore.Extensions;

public static partial class StringExtensions
{
    public static string ToSnakeCase(this string input)
    {
        return SnakeCaseRegex().Replace(input, "$1_$2").ToLower();
    }

    [GeneratedRegex("([a-z])([A-Z])")]
    private static partial Regex SnakeCaseRegex();
}
