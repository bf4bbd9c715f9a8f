using System;
using System.Linq;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Sequencer;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Render
{
    [Collection("IoC")]
    public class ContentProviderAndBlendTests
    {
        [Fact]
        public void RuntimeContentProvider_AnswersSequencesAndMutexGroupsOfTheContent()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var content = new RuntimeContent();
                var sequence = content.Create(new SequenceFactory(), Guid.NewGuid());
                var group = content.Create(new MutexGroupFactory(), Guid.NewGuid());
                var provider = new RuntimeContentProvider(content);

                Assert.Same(sequence, Assert.Single(provider.Sequences));
                Assert.IsType<SequenceImpl>(sequence);
                Assert.Same(group, Assert.Single(provider.MutexGroups));
                Assert.Null(provider.GetMutexGroup(0));
                Assert.Null(provider.GetSequence("no such sequence"));
            }
            finally
            {
                IoC.Dispose();
            }
        }

        private static ValueBuffer<ProPhotoColor> Buffer(ValueBufferManager<ProPhotoColor> manager, ProPhotoColor color)
        {
            var buffer = manager.AllocateBuffer(1);
            buffer.Data[0] = color;
            return buffer;
        }

        [Fact]
        public void ColorBlendMethods_MixTheirResultBySourceAlpha()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var content = new RuntimeContent();
                var manager = new ValueBufferManager<ProPhotoColor>(1);
                var dst = new ProPhotoColor(0.2f, 0.8f, 0.5f, 1f);

                var darken = Buffer(manager, dst);
                new DarkenColorBlendMethodImpl(content, Guid.NewGuid(), null).Blend(Buffer(manager, new ProPhotoColor(0.6f, 0.4f, 0.5f, 1f)), darken);
                Assert.Equal(new[] { 0.2f, 0.4f, 0.5f }, new[] { darken.Data[0].R, darken.Data[0].G, darken.Data[0].B });

                // Half alpha mixes the difference half in: |0.6 - 0.2| = 0.4 -> 0.3.
                var difference = Buffer(manager, dst);
                new DifferenceColorBlendMethodImpl(content, Guid.NewGuid(), null).Blend(Buffer(manager, new ProPhotoColor(0.6f, 0.8f, 0.5f, 0.5f)), difference);
                Assert.Equal(0.3f, difference.Data[0].R, 5);
                Assert.Equal(0.4f, difference.Data[0].G, 5);

                // Dodge with a white source and burn with a black source saturate.
                var dodge = Buffer(manager, dst);
                new ColorDodgeColorBlendMethodImpl(content, Guid.NewGuid(), null).Blend(Buffer(manager, new ProPhotoColor(1f, 0.5f, 0f, 1f)), dodge);
                Assert.Equal(new[] { 1f, 1f, 0.5f }, new[] { dodge.Data[0].R, dodge.Data[0].G, dodge.Data[0].B });
                var burn = Buffer(manager, dst);
                new ColorBurnColorBlendMethodImpl(content, Guid.NewGuid(), null).Blend(Buffer(manager, new ProPhotoColor(0f, 1f, 1f, 1f)), burn);
                Assert.Equal(new[] { 0f, 0.8f, 0.5f }, new[] { burn.Data[0].R, burn.Data[0].G, burn.Data[0].B });
            }
            finally
            {
                IoC.Dispose();
            }
        }

        /// <summary>
        /// The blend mode property holds the blend method that the blended effect renders with; a replaced one goes.
        /// </summary>
        [Fact]
        public void BlendedEffect_KeepsTheBlendMethodItUsesAndLetsAReplacedOneGo()
        {
            var design = new DesignTimeContent("Show");
            var blended = design.CreateObject(BlendedIntensityEffect.Type2D);
            blended.FindPropertyByIdentifier(BlendedEffect.PropertyNameBlendmode).SetValue(design.CreateObject(NormalIntensityBlendMethod.Type));
            var content = new RuntimeContent();
            content.Register(new BlendedIntensityEffectFactory<Vector2D>(BlendedIntensityEffect.Type2D, new ValueBufferManager<HdrIntensity>(1)));
            content.Register(NormalIntensityBlendMethodImpl.Factory);
            var blendMode = (RuntimeProperty<RuntimeContentObject>)content.Create(blended).FindPropertyByIdentifier(BlendedEffect.PropertyNameBlendmode);
            RuntimeContentObject first = blendMode.Value;
            Assert.False(first.IsReleased);

            RuntimeContentObject second = content.Create(design.CreateObject(NormalIntensityBlendMethod.Type));
            blendMode.Value = second;
            second.Release();

            Assert.False(second.IsReleased);
            Assert.True(first.IsReleased);
        }
    }
}
