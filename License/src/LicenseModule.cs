using Autofac;
using Torverex.License.Contracts.Internal;

namespace License {
    /// <summary>
    /// Class <see cref="LicenseModule"/> implements an Autofac module (for license service).
    /// </summary>
    public class LicenseModule : Module {
        /// <summary>
        /// Registered as a single instance so every consumer shares one subscription to tier
        /// changes.
        /// </summary>
        protected override void Load(ContainerBuilder builder) {
            base.Load(builder);
            builder.RegisterType<LicenseManager>().As<ILicenseManager>().SingleInstance();
        }
    }
}
