/*
 * Maps between the model's CueMode and the contract CueEndBehavior enum in both directions. Each
 * of the three members Continue, Repeat and Wait maps to the member of the same name, so a round
 * trip through both methods gives back the starting value. Any other value throws instead of being
 * passed through.
 */
using System.ComponentModel;
using ContractsCueEndBehavior = Torverex.Contracts.Content.CueEndBehavior;

namespace Torverex.Content.Model
{
	/// <summary> 
	///     为<see cref="CueMode"/>类型提供扩展方法。
	/// </summary>
	public static class CueModeExtensions
	{
        /// <summary> 
        ///     转换为<see cref="Torverex.Contracts.Content.CueEndBehavior"/>枚举。
        /// </summary>
        /// <param name="cueMode"> 
        ///     待转换的<see cref="CueMode"/>枚举。
        /// </param>
        /// <returns> 
        ///     转换得到的<see cref="Torverex.Contracts.Content.CueEndBehavior"/>枚举。
        /// </returns>
        public static ContractsCueEndBehavior ToCueEndBehavior(this CueMode cueMode)
        {
            // Any value outside the three named members, such as an integer cast to CueMode, falls
            // to the default branch.
            switch(cueMode)
            {
                case CueMode.Continue:
                    return ContractsCueEndBehavior.Continue;
                case CueMode.Repeat:
                    return ContractsCueEndBehavior.Repeat;
                case CueMode.Wait:
                    return ContractsCueEndBehavior.Wait;
                default:
                    // Throws InvalidEnumArgumentException with the localized InvalidCueMode
                    // message, formatted with the value that did not match.
                    throw new InvalidEnumArgumentException(string.Format(Properties.Resources.InvalidCueMode, cueMode));
            }
        }

        /// <summary> 
        ///     转换为<see cref="CueMode"/>枚举。
        /// </summary>
        /// <param name="cueEndBehavior"> 
        ///     待转换的<see cref="Torverex.Contracts.Content.CueEndBehavior"/>枚举。
        /// </param>
        /// <returns> 
        ///     转换得到的<see cref="CueMode"/>枚举。
        /// </returns>
        public static CueMode ToCueMode(this ContractsCueEndBehavior cueEndBehavior)
        {
            // This is the inverse of ToCueEndBehavior and covers the same three members.
            switch(cueEndBehavior)
            {
                case ContractsCueEndBehavior.Continue:
                    return CueMode.Continue;
                case ContractsCueEndBehavior.Repeat:
                    return CueMode.Repeat;
                case ContractsCueEndBehavior.Wait:
                    return CueMode.Wait;
                default:
                    // The same InvalidCueMode resource message is used here, even though the input
                    // is a CueEndBehavior.
                    throw new InvalidEnumArgumentException(string.Format(Properties.Resources.InvalidCueMode, cueEndBehavior));
            }
        }
    }
}
