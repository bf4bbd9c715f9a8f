using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.OldRenderEngine.Effects.Engine.Animation;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Content
{
    public class KeyframeAnimationTests
    {
        internal sealed class StoredProperty : IPersistentContentObjectProperty
        {
            public string Name { get; set; }

            public string Value { get; set; }

            public List<string> Keys { get; set; }

            public List<string> Values { get; set; }
        }

        private static DesignTimeProperty KeyFrames(DesignTimeContentObject animation)
        {
            return animation.FindPropertyByIdentifier(KeyFrameAnimationDescription.PropertyNameKeyFrames)
                ?? animation.FindPropertyByDisplayName(KeyFrameAnimationDescription.PropertyNameKeyFrames);
        }

        [Fact]
        public void LinearAnimationKeyframesAreStoredAsTimesAndValuesAndReadBack()
        {
            var content = new DesignTimeContent("Show");
            var animation = content.CreateObject(KeyFrameAnimationTypes.DoubleLinearAnimation);
            Assert.True(animation.Type.ContentClass.IsKindOf(KeyFrameAnimationDescription.LinearAnimation));
            Assert.False(animation.Type.ContentClass.IsKindOf(KeyFrameAnimationDescription.StepAnimation));

            var keyFrames = KeyFrames(animation);
            keyFrames.SetValue(new CollectionPropertyValue<KeyValuePair<long, double>>(new[]
            {
                new KeyValuePair<long, double>(0L, 0.0),
                new KeyValuePair<long, double>(10000000L, 0.5),
                new KeyValuePair<long, double>(20000000L, 1.25),
            }));

            var stored = new StoredProperty();
            Assert.True(keyFrames.SavePersistentValue(stored));
            Assert.Equal(new[] { "0", "10000000", "20000000" }, stored.Keys);
            Assert.Equal(new[] { "0", "0.5", "1.25" }, stored.Values);

            var copy = KeyFrames(content.CreateObject(KeyFrameAnimationTypes.DoubleLinearAnimation));
            Assert.True(copy.LoadPersistentValue(stored, out bool needsResolve));
            Assert.False(needsResolve);
            var frames = ((CollectionPropertyValue<KeyValuePair<long, double>>)copy.GetValue()).Elements;
            Assert.Equal(1.25, frames.Single(f => f.Key == 20000000L).Value);
        }

        [Fact]
        public void KeyframesWithUnequalTimesAndValuesLoadAsNoKeyframes()
        {
            var content = new DesignTimeContent("Show");
            var keyFrames = KeyFrames(content.CreateObject(KeyFrameAnimationTypes.IntStepAnimation));
            var stored = new StoredProperty { Keys = new List<string> { "0", "5" }, Values = new List<string> { "1" } };

            Assert.True(keyFrames.LoadPersistentValue(stored, out _));
            Assert.Null(keyFrames.GetValue());

            stored = new StoredProperty { Keys = new List<string> { "soon" }, Values = new List<string> { "1" } };
            Assert.False(keyFrames.LoadPersistentValue(stored, out _));
        }

        [Fact]
        public void RuntimeAnimationsInterpolateLinearlyBetweenKeyframesAndStepAnimationsHold()
        {
            var content = new DesignTimeContent("Show");
            var linear = content.CreateObject(KeyFrameAnimationTypes.DoubleLinearAnimation);
            KeyFrames(linear).SetValue(new CollectionPropertyValue<KeyValuePair<long, double>>(new[]
            {
                new KeyValuePair<long, double>(20000000L, 1.0),
                new KeyValuePair<long, double>(0L, 0.0),
                new KeyValuePair<long, double>(40000000L, 0.0),
            }));
            var step = content.CreateObject(KeyFrameAnimationTypes.IntStepAnimation);
            KeyFrames(step).SetValue(new CollectionPropertyValue<KeyValuePair<long, int>>(new[]
            {
                new KeyValuePair<long, int>(0L, 10),
                new KeyValuePair<long, int>(10000000L, 20),
            }));

            // The factories as the core registers them (CoreLifetimeManager.RegisterAnimation).
            var runtime = new RuntimeContent();
            runtime.Register(LinearDoubleAnimationFactory.Instance);
            runtime.Register(new GenericStepAnimationFactory<int>(KeyFrameAnimationTypes.IntStepAnimation));
            var linearRuntime = (AnimationDescImpl)runtime.EnforceInstance(linear);
            var stepRuntime = (AnimationDescImpl)runtime.EnforceInstance(step);

            Assert.Equal(0.5, (double)linearRuntime.Animate(10000000L, null), 9);
            Assert.Equal(0.75, (double)linearRuntime.Animate(25000000L, null), 9);
            Assert.Equal(1.0, (double)linearRuntime.Animate(20000000L, null), 9);
            Assert.Equal(0.0, (double)linearRuntime.Animate(-5L, null), 9);
            Assert.Equal(0.0, (double)linearRuntime.Animate(90000000L, null), 9);

            Assert.Equal(10, stepRuntime.Animate(9999999L, 0));
            Assert.Equal(20, stepRuntime.Animate(10000000L, 0));
            Assert.Equal(20, stepRuntime.Animate(50000000L, 0));
        }

        /// <summary>
        /// Keyframes keep the order they are stored in; the step animations hold the latest one at or before the time
        /// all the same, as the linear ones interpolate between them.
        /// </summary>
        [Fact]
        public void StepAnimationsHoldTheLatestKeyframeWhateverOrderTheKeyframesAreStoredIn()
        {
            var content = new DesignTimeContent("Show");
            var step = content.CreateObject(KeyFrameAnimationTypes.IntStepAnimation);
            KeyFrames(step).SetValue(new CollectionPropertyValue<KeyValuePair<long, int>>(new[]
            {
                new KeyValuePair<long, int>(20000000L, 30),
                new KeyValuePair<long, int>(0L, 10),
                new KeyValuePair<long, int>(10000000L, 20),
            }));
            var vector = content.CreateObject(KeyFrameAnimationTypes.VectorStepAnimation);
            KeyFrames(vector).SetValue(new CollectionPropertyValue<KeyValuePair<long, double>>(new[]
            {
                new KeyValuePair<long, double>(20000000L, 30),
                new KeyValuePair<long, double>(0L, 10),
                new KeyValuePair<long, double>(10000000L, 20),
            }));

            var runtime = new RuntimeContent();
            runtime.Register(new GenericStepAnimationFactory<int>(KeyFrameAnimationTypes.IntStepAnimation));
            runtime.Register(new VectorStepAnimationFactory(KeyFrameAnimationTypes.VectorStepAnimation));
            AnimationDescImpl Initialized(AnimationDescImpl animation, DesignTimeContentObject spec)
            {
                animation.Initialize(spec);
                return animation;
            }

            foreach (var animation in new[]
            {
                (AnimationDescImpl)runtime.EnforceInstance(step),
                Initialized(new GenericStepAnimationImpl<int>(runtime, KeyFrameAnimationTypes.IntStepAnimation, System.Guid.NewGuid(), null), step),
                Initialized(new StepKeyFrameAnimationDescImpl<int>(runtime, KeyFrameAnimationTypes.IntStepAnimation, System.Guid.NewGuid(), null), step),
            })
            {
                Assert.Equal(new object[] { 10, 20, 30 }, new[] { 5000000L, 15000000L, 25000000L }.Select(time => animation.Animate(time, 0)));
            }

            foreach (var animation in new[]
            {
                (AnimationDescImpl)runtime.EnforceInstance(vector),
                Initialized(new VectorStepAnimationImpl(runtime, KeyFrameAnimationTypes.VectorStepAnimation, System.Guid.NewGuid(), null), vector),
            })
            {
                Assert.Equal(new object[] { new Vector2D(10, 1), new Vector2D(20, 1), new Vector2D(30, 1) }, new[] { 5000000L, 15000000L, 25000000L }.Select(time => animation.Animate(time, new Vector2D(0, 1))));
            }
        }

        [Fact]
        public void VectorStepAnimationWithoutKeyframesKeepsThePreviousValue()
        {
            var content = new DesignTimeContent("Show");
            var step = content.CreateObject(KeyFrameAnimationTypes.VectorStepAnimation);

            // The factory as the core registers it (CoreLifetimeManager.RegisterAnimation).
            var runtime = new RuntimeContent();
            runtime.Register(new VectorStepAnimationFactory(KeyFrameAnimationTypes.VectorStepAnimation));
            var stepRuntime = (AnimationDescImpl)runtime.EnforceInstance(step);

            Assert.Equal(new Vector2D(1, 2), stepRuntime.Animate(5000000L, new Vector2D(1, 2)));
        }
    }
}
