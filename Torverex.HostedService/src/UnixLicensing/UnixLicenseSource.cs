/*
 * Builds this instance's license grant from client online information that the repository pool
 * raises as events, and serves it to pollers, asking to be checked every 30 seconds. The handler
 * parses one entry of the client's additional information into three flags, two numbers and
 * feature bits, then stores a new grant with its arrival time. GetCurrentLicenseGrant returns that
 * grant only while it is at most 180 seconds old. The constructor subscribes to the event and
 * Dispose unsubscribes.
 */
using System;
using System.Linq;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Timing;

namespace UnixLicensing
{
    [RequirePlatform(PlatformID.Unix)]
    [SingletonService(typeof(ILicenseSource))]
    internal sealed class UnixLicenseSource : ILicenseSource, IDisposable
    {
        private readonly IInstanceInformationProvider instanceInformation;
        private readonly InstanceRepositoryPool repositoryPool;

        private LicenseGrant currentGrant;
        private Int64 lastUpdateMicroseconds;

        private readonly String licenseId;
        public String LicenseId => licenseId;
        public UnixLicenseSource(IInstanceInformationProvider information, InstanceRepositoryPool pool)
        {
            currentGrant = LicenseGrant.Empty;
            instanceInformation = information;
            repositoryPool = pool;
            repositoryPool.ClientOnlineInformationReceived += OnClientOnlineInformationReceived;
            licenseId = instanceInformation.InstanceId.ToString();
        }

        public void Dispose() => repositoryPool.ClientOnlineInformationReceived -= OnClientOnlineInformationReceived;

        public LicenseGrant GetCurrentLicenseGrant()
        {
            // 180,000,000 µs is 180 s. A poll 180 s after an update still gets the grant; one at
            // 210 s gets Empty unless a newer event arrived. Before any event, currentGrant is
            // still Empty, so the zero starting timestamp has no effect.
            return HighResolutionCounter.ClockMicroseconds - lastUpdateMicroseconds > 180000000L ? LicenseGrant.Empty : currentGrant;
        }

        public Boolean ShouldCheckRegularly(out Int32 interval)
        {
            interval = 30000;
            return true;
        }

        private void OnClientOnlineInformationReceived(Object sender, DataHubClientOnlineEventArgs e)
        {
            // Events are ignored unless the instance type matches a fixed value, the id is this
            // instance's and the expected information key is present.
            if (e.InstanceType != Strings.Decoder.Get(574266296 ^ 574266954) || e.InstanceId != instanceInformation.InstanceId || !e.AdditionalInformation.TryGetValue(Strings.Decoder.Get(-793188732 ^ -793185750), out String information))
            {
                return;
            }

            String[] parts = information.Split(Strings.Decoder.Get(~1358574941 ^ -1358569874));
            Int32 firstNumber = 0;
            Int32 secondNumber = 0;
            Boolean firstFlag = false;
            Boolean secondFlag = false;
            Boolean thirdFlag = false;
            LicensableFeatures features = 0;

            // Parts are handled in order, and later ones win. A repeated numeric prefix keeps its
            // last value, and an unparsable value resets that number to 0 because TryParse writes
            // 0 on failure. A pair that does not split into exactly two pieces leaves the number
            // as it was.
            for (Int32 i = 0; i < parts.Length; i++)
            {
                if (parts[i].Equals(Strings.Decoder.Get(-853478793 ^ -853481819), StringComparison.Ordinal))
                {
                    firstFlag = true;
                }
                else if (parts[i].Equals(Strings.Decoder.Get(1087411948 ^ 479749458 ^ 1548281694), StringComparison.Ordinal))
                {
                    secondFlag = true;
                }
                else if (parts[i].Equals(Strings.Decoder.Get((1728462456 - 1507951380) ^ 220507746), StringComparison.Ordinal))
                {
                    thirdFlag = true;
                }
                else if (parts[i].StartsWith(Strings.Decoder.Get(-588705315 ^ -588708615), StringComparison.Ordinal))
                {
                    String[] pair = parts[i].Split(Strings.Decoder.Get(~414092676 ^ -414095545));

                    if (pair.Length == 2)
                    {
                        _ = Int32.TryParse(pair[1], out firstNumber);
                    }
                }
                else if (parts[i].StartsWith(Strings.Decoder.Get(~-1423199899 ^ 1423203288), StringComparison.Ordinal))
                {
                    String[] pair = parts[i].Split(Strings.Decoder.Get(1542798324 ^ 1542794952));

                    if (pair.Length == 2)
                    {
                        _ = Int32.TryParse(pair[1], out secondNumber);
                    }
                }
                else
                {
                    // This runs for each unrecognised part and tests every non-zero enum name
                    // against the whole parts array, so the resulting bits do not depend on how
                    // many unrecognised parts there are.
                    foreach (LicensableFeatures feature in (LicensableFeatures[]) Enum.GetValues(typeof(LicensableFeatures)))
                    {
                        if (feature != 0 && parts.Contains(feature.ToString()))
                        {
                            features |= feature;
                        }
                    }
                }
            }

            // Every accepted event creates a new LicenseGrant. LicenseRefreshService therefore
            // sees a different reference on its next poll and republishes, even when the content
            // is unchanged.
            lastUpdateMicroseconds = HighResolutionCounter.ClockMicroseconds;
            currentGrant = new LicenseGrant(Strings.Decoder.Get(~-1159607053 ^ 1159603812), firstFlag, secondFlag, thirdFlag, firstNumber, secondNumber, features);
        }
    }
}
