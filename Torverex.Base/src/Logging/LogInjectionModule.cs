using System;
using System.Linq;
using Autofac;
using Autofac.Core;
using Autofac.Core.Activators.Reflection;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;
using log4net;

namespace Torverex.Base.Logging
{
    /// <summary>
    /// Autofac module that hands every component taking an <see cref="ILog"/> in its constructor a
    /// logger of the application's "Log" repository, named after the component's type.
    /// </summary>
    internal sealed class LogInjectionModule : Module
    {
        /// <summary>
        /// Adds the logger parameter to the resolve pipeline of each registration whose component
        /// has a constructor that takes an <see cref="ILog"/>; other resolves are left alone.
        /// </summary>
        /// <param name="componentRegistry">The registry the registration belongs to.</param>
        /// <param name="registration">The registration to update.</param>
        protected override void AttachToComponentRegistration(IComponentRegistryBuilder componentRegistry, IComponentRegistration registration)
        {
            if (!(registration.Activator is ReflectionActivator activator)
                || !activator.LimitType.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType == typeof(ILog))))
            {
                return;
            }

            registration.PipelineBuilding += (sender, pipeline) => pipeline.Use(PipelinePhase.ParameterSelection, (context, next) =>
            {
                context.ChangeParameters(context.Parameters.Union(new[]
                {
                    new ResolvedParameter((parameter, c) => parameter.ParameterType == typeof(ILog),
                                          (parameter, c) => LogManager.GetLogger("Log", parameter.Member.DeclaringType.Name))
                }));
                next(context);
            });
        }
    }
}
