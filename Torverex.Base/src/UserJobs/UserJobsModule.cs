using Autofac;
using Torverex.Contracts.Internal.UserAccess;

namespace UserJobs
{
    /// <summary>
    /// Autofac module for the background jobs of users, scripts and the REST API.
    /// </summary>
    internal sealed class UserJobsModule : Module
    {
        /// <summary>
        /// Jobs run at the same time; a further job waits for a free worker.
        /// </summary>
        private const int MaximumParallelJobs = 2;

        /// <summary>
        /// Finished jobs kept for status queries.
        /// </summary>
        private const int JobHistoryCount = 50;

        /// <summary>
        /// Registers one <see cref="UserJobs"/>, started on first use and stopped with the
        /// container, and the <see cref="UserJobFactory"/> that builds jobs on it.
        /// </summary>
        /// <param name="builder">The <see cref="ContainerBuilder"/> to update.</param>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<UserJobs>()
                .As<IUserJobs>()
                .SingleInstance()
                .OnActivated(e => e.Instance.Initialize(MaximumParallelJobs, JobHistoryCount));

            builder.RegisterType<UserJobFactory>()
                .As<IUserJobFactory>()
                .SingleInstance();
        }
    }
}
