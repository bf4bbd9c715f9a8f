/*
 * Assembly-level attribute that records a service release number as a 16-bit unsigned value, set
 * once through the constructor and read-only afterwards.
 */
using System;

namespace Torverex.Base.Utils.CustomAttributes {
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ApplicationServiceReleaseVersionNumberAttribute : Attribute {
        public ApplicationServiceReleaseVersionNumberAttribute(ushort serviceReleaseNumber) {
            this.ServiceReleaseNumber = serviceReleaseNumber;
        }

        public ushort ServiceReleaseNumber { get; }
    }
}
