using System.Linq;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.Scenes;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Effects.Engine.Scenes;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Render
{
    [Collection("IoC")]
    public class SceneEffectTests
    {
        [Fact]
        public void SceneEffectGivesEachPositionTheValueOfTheFunctionWhoseRectangleHoldsIt()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var design = new DesignTimeContent("Show");
                var scene = design.CreateObject(ContentSceneTypes.IntensityType);
                scene.FindPropertyByIdentifier("Torverex.ContentScene.Values").SetValue(new CollectionPropertyValue<HdrIntensity>(new[] { new HdrIntensity(0.2f), new HdrIntensity(0.9f) }));
                scene.SetPropertyValue(ContentScene.PropertyFunctionPositions, new CollectionPropertyValue<Vector3D>(new[] { new Vector3D(0.25, 0.5, 0), new Vector3D(0.75, 0.5, 0) }));
                scene.SetPropertyValue(ContentScene.PropertyFunctionSizes, new CollectionPropertyValue<Size3D>(new[] { new Size3D(0.5, 1, 0), new Size3D(0.5, 1, 0) }));
                var spec = design.CreateObject(SceneEffectTypes.IntensityType);
                spec.FindPropertyByIdentifier(SceneEffect.PropertyNameScene).SetValue(scene);
                var buffers = new ValueBufferManager<HdrIntensity>(16);
                var runtime = new RuntimeContent();
                runtime.Register(new ContentSceneFactory<HdrIntensity>(ContentSceneTypes.IntensityType));
                runtime.Register(new SceneEffect2DFactrory<HdrIntensity>(SceneEffectTypes.IntensityType, buffers));
                var effect = (IRenderEffect<Vector2D, HdrIntensity>)runtime.Create(spec);
                effect.UpdateSize(new Vector2D(1, 1));
                effect.UpdateTargetPositions(new[] { new Vector2D(0.2, 0.5), new Vector2D(0.7, 0.3), new Vector2D(0.5, 1.5) });

                effect.Prepare(0, 1000000);
                var buffer = effect.Render(0, 1000000, 0, 3);
                effect.AfterUpdate();

                // The third position lies outside both functions' rectangles.
                Assert.Equal(new[] { 0.2f, 0.9f, 0f }, buffer.Data.Take(3).Select(v => v.I).ToArray());
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
