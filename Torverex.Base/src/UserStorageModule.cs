using Autofac;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;

// ReSharper disable once CheckNamespace
namespace Torverex.Base
{
    /// <summary>
    /// Autofac module for the user storage.
    /// </summary>
    internal sealed class UserStorageModule : Module
    {
        /// <summary>
        /// Registers <see cref="UserStorage"/> for both its public and its internal interface.
        /// </summary>
        /// <param name="builder">The <see cref="ContainerBuilder"/> to update.</param>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<UserStorage>()
                .As<IUserStorage>()
                .As<IUserStorageInternal>()
                .SingleInstance();
        }
    }
}
