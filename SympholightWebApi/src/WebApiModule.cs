using Autofac;

using Torverex.Contracts.Internal;

namespace SympholightWebApi
{
    /// <summary>
    /// Autofac module for the REST API and the static file webserver, both resolved by key as
    /// <see cref="IWebHostBuilderIntegration"/>.
    /// </summary>
    public class WebApiModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<WebApiLibrary>().Keyed<IWebHostBuilderIntegration>("RestApi").SingleInstance();
            builder.RegisterType<StaticFileWebserver>().Keyed<IWebHostBuilderIntegration>("StaticFileWebserver").SingleInstance();
        }
    }
}
