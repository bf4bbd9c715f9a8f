using Autofac;
using Autofac.Core;
using Torverex.Base.Timing;
using Torverex.Content.Model;
using Torverex.RenderEngine.Core;
using log4net;

namespace Torverex.RenderEngine {
  internal sealed class RenderEngineModule : Module {

    public RenderEngineModule() {
    }

    protected override void Load(ContainerBuilder builder) {
      base.Load(builder);
      // A single shared engine instance, so every caller controls the same render and output
      // threads.
      builder.RegisterType<RenderEngineControl>().As<IRenderEngineControl>().SingleInstance();
    }
  }
}
