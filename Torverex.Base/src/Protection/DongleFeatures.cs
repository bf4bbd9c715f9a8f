using System;
using System.Collections.Generic;

namespace Torverex.Base.Protection
{
    /// <summary>
    /// The feature bits of a dongle or hardware protection, readable as
    /// <see cref="SympholightDongleFeatures"/> and as text.
    /// </summary>
    public sealed class DongleFeatures
    {
        /// <summary>
        /// Create the features of the given bits.
        /// </summary>
        /// <param name="featureBits">Feature bits as read from the protection.</param>
        public DongleFeatures(ulong featureBits)
        {
            Features = (SympholightDongleFeatures)featureBits;
        }

        /// <summary>
        /// The feature bits.
        /// </summary>
        public SympholightDongleFeatures Features { get; }

        /// <summary>
        /// Checks whether a feature is set.
        /// </summary>
        public bool IsActive(SympholightDongleFeatures feature)
        {
            return feature != SympholightDongleFeatures.None && (Features & feature) == feature;
        }

        /// <summary>
        /// Lists the names of the set features.
        /// </summary>
        /// <param name="noFeaturesText">Text returned when no feature is set.</param>
        /// <param name="separator">Text between two names.</param>
        public string GetCurrentFeaturesText(string noFeaturesText, string separator)
        {
            var names = new List<string>();
            for (int bit = 0; bit < 64; bit++)
            {
                var feature = (SympholightDongleFeatures)(1UL << bit);
                if (IsActive(feature))
                {
                    names.Add(Enum.IsDefined(typeof(SympholightDongleFeatures), feature) ? feature.ToString() : "Bit" + bit);
                }
            }
            return names.Count == 0 ? noFeaturesText : string.Join(separator, names);
        }
    }
}
