using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.Content.Model.Scenes;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Content
{
    public class ContentModelTests
    {
        /// <summary>Runtime object of any content type, as the engine's factories build them.</summary>
        private sealed class GenericRuntimeObject : RuntimeContentObject
        {
            public GenericRuntimeObject(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
                : base(owner, type, id, designTimeObjectIdentificator)
            {
            }

            public int ChangeCount { get; private set; }

            protected override void OnPropertyChanged(RuntimeProperty property)
            {
                base.OnPropertyChanged(property);
                ChangeCount++;
            }
        }

        private sealed class GenericFactory : ContentObjectFactory
        {
            public GenericFactory(ContentObjectType type) : base(type)
            {
            }

            public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            {
                return new GenericRuntimeObject(owner, ManufacturedType, id, designTimeObjectIdentificator);
            }
        }

        private static ValueTypePropertyDescriptor<T> ValueOf<T>(ContentClass contentClass)
        {
            return contentClass.Properties.OfType<ValueTypePropertyDescriptor<T>>().Single();
        }

        private static RuntimeContent RuntimeFor(params ContentObjectType[] types)
        {
            var runtime = new RuntimeContent();
            foreach (var type in types)
            {
                runtime.Register(new GenericFactory(type));
            }

            return runtime;
        }

        [Fact]
        public void EffectPropertiesAreSetAtDesignTimeAndReachTheRuntimeObject()
        {
            var content = new DesignTimeContent("Show");
            var color = content.CreateObject(SolidColorEffect.Type2D);
            var intensity = content.CreateObject(SolidIntensityEffect.Type1D);
            var colorValue = ValueOf<ProPhotoColor>(SolidColorEffect.Class2D);
            var intensityValue = ValueOf<HdrIntensity>(SolidIntensityEffect.Class1D);

            Assert.Equal(ProPhotoColors.Black, color.GetPropertyValue(colorValue));
            Assert.Equal(HdrIntensity.Full, intensity.GetPropertyValue(intensityValue));

            var red = new ProPhotoColor(1f, 0f, 0f, 1f);
            color.SetPropertyValue(colorValue, red);
            color.SetPropertyValue(BaseContentClass.PropertyIdentifier, "RedWash");
            Assert.True(content.IsDirty);
            Assert.Same(color, content.GetObjectByIdentifier("RedWash"));
            Assert.Equal(2, content.GetElementsByClass(SolidChannelValueEffect.Class).Count);

            var runtime = RuntimeFor(SolidColorEffect.Type2D, SolidIntensityEffect.Type1D);
            var runtimeColor = runtime.EnforceInstance(color);
            Assert.IsType<GenericRuntimeObject>(runtimeColor);
            Assert.Equal(color.ID, runtimeColor.ID);
            Assert.Equal(red, runtimeColor.GetPropertyValue(colorValue));
            Assert.Equal("RedWash", runtimeColor.Identifier);
            Assert.Same(runtimeColor, runtime.GetObjectByIdentifier("RedWash"));
            Assert.Same(runtimeColor, runtime.EnforceInstance(color));
        }

        [Fact]
        public void ColorEffectsOfEachDimensionAreReadBackFromTheShowAsTheirOwnType()
        {
            // The show reader takes the first of the core's registered types that has the identifier
            // the saved object names.
            var runtime = new RuntimeContent();
            RegisteredContentTypes.Register(runtime);
            var saved = new DesignTimeContent("Show");
            var reader = new SympholightCore.ContentModel.PersistentModelReader(new DesignTimeContent("Show"), runtime.RegisteredTypes);
            foreach (var type in new[] { SolidColorEffect.Type2D, SolidColorEffect.Type3D, SolidColorFadeEffect.Type2D, SolidColorFadeEffect.Type3D })
            {
                var persistent = SympholightCore.ContentModel.PersistentModelWriter.GetPersistentObject(saved.CreateObject(type));
                Assert.True(reader.ReadContentObject(persistent, out DesignTimeContentObject read));
                Assert.Same(type, read.Type);
            }
        }

        [Fact]
        public void RgbwEffectKeepsItsFourChannelValueOnTheWayToRuntime()
        {
            var content = new DesignTimeContent("Show");
            var rgbw = content.CreateObject(SolidRgbwEffect.Type3D);
            var value = ValueOf<RgbwColor>(SolidRgbwEffect.Class3D);
            var warmWhite = new RgbwColor(0.2f, 0.1f, 0f, 0.9f, 1f);

            rgbw.SetPropertyValue(value, warmWhite);

            var runtime = RuntimeFor(SolidRgbwEffect.Type3D);
            Assert.Equal(warmWhite, runtime.EnforceInstance(rgbw).GetPropertyValue(value));
            Assert.True(rgbw.Type.ContentClass.IsKindOf(SolidChannelValueEffect.Class));
        }

        [Fact]
        public void TextValuesParseThroughThePropertyType()
        {
            var content = new DesignTimeContent("Show");
            var intensity = content.CreateObject(SolidIntensityEffect.Type1D);
            var property = intensity.GetProperty(ValueOf<HdrIntensity>(SolidIntensityEffect.Class1D));

            string text = property.GetTextValue();
            Assert.False(string.IsNullOrEmpty(text));
            Assert.False(property.TryParse("not an intensity"));
            Assert.Equal(HdrIntensity.Full, property.Value);
            Assert.True(property.TryParse(text));
        }

        [Fact]
        public void SequenceWithCuesInAMutexGroupBuildsItsRuntimeObjects()
        {
            var content = new DesignTimeContent("Show");
            var sequence = content.CreateObject(Sequence.Type);
            var first = content.CreateObject(SequenceCue.Type);
            var second = content.CreateObject(SequenceCue.Type);
            first.SetPropertyValue(SequenceCue.PropertyLength, 5000000L);
            second.SetPropertyValue(SequenceCue.PropertyFadeInTime, 2000000L);
            sequence.SetPropertyValue(Sequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(new[] { first, second }));
            sequence.SetPropertyValue(Sequence.PropertyExcludeCollection, 3);
            var group = content.CreateObject(MutexGroup.Type);
            group.SetPropertyValue(MutexGroup.PropertyDescriptorMutexId, 3);
            group.SetPropertyValue(MutexGroup.PropertySequences, new CollectionPropertyValue<DesignTimeContentObject>(new[] { sequence }));

            Assert.Equal(100.0f, sequence.GetPropertyValue(Sequence.PropertyOpacity));
            Assert.True(sequence.GetPropertyValue(Sequence.PropertyLoop));
            Assert.Equal(2, first.InternalReferenceCount + second.InternalReferenceCount);

            var runtime = RuntimeFor(Sequence.Type, SequenceCue.Type, MutexGroup.Type);
            var runtimeGroup = runtime.EnforceInstance(group);
            var runtimeSequence = runtimeGroup.GetPropertyValue(MutexGroup.PropertySequences).Single();
            Assert.Equal(sequence.ID, runtimeSequence.ID);
            var cues = runtimeSequence.GetPropertyValue(Sequence.PropertyCues);
            Assert.Equal(new[] { first.ID, second.ID }, cues.Select(c => c.ID));
            Assert.Equal(5000000L, cues[0].GetPropertyValue(SequenceCue.PropertyLength));
            Assert.Null(cues[1].GetProperty(SequenceCue.PropertyFadeInTime));
            Assert.Equal(3, runtime.GetAllInstances(SequenceCue.Class).Count + runtime.GetAllInstances(MutexGroup.Class).Count);

            int changesAfterInitialize = ((GenericRuntimeObject)runtimeSequence).ChangeCount;
            runtimeSequence.SetPropertyValue(Sequence.PropertyOpacity, 50f);
            runtimeSequence.SetPropertyValue(Sequence.PropertyOpacity, 50f);
            Assert.Equal(changesAfterInitialize + 1, ((GenericRuntimeObject)runtimeSequence).ChangeCount);
            Assert.Equal(100.0f, sequence.GetPropertyValue(Sequence.PropertyOpacity));
        }

        [Fact]
        public void CueFadeModesConvertHoldLastFrameBothWays()
        {
            Assert.Equal(Torverex.Contracts.Content.FadeBehavior.HoldLastFrame, RegularFadeMode.HoldLastFrame.ToFadeBehavior());
            Assert.Equal(RegularFadeMode.HoldLastFrame, Torverex.Contracts.Content.FadeBehavior.HoldLastFrame.ToRegularFadeMode());
            Assert.Equal(Torverex.Contracts.Content.CueSkipBehavior.HoldLastFrame, SkipFadeMode.HoldLastFrame.ToCueSkipBehavior());
            Assert.Equal(SkipFadeMode.HoldLastFrame, Torverex.Contracts.Content.CueSkipBehavior.HoldLastFrame.ToSkipFadeMode());
        }

        [Fact]
        public void ColorSceneEffectTakesItsSceneValuesAndPositionsToRuntime()
        {
            var content = new DesignTimeContent("Show");
            var scene = content.CreateObject(ContentSceneTypes.ColorType);
            var values = (CollectionPropertyDescriptor<ProPhotoColor>)ContentSceneTypes.ColorClass.GetPropertyDescriptionByIdentifier("Torverex.ContentScene.Values");
            var red = new ProPhotoColor(1f, 0f, 0f, 1f);
            var blue = new ProPhotoColor(0f, 0f, 1f, 1f);
            Assert.Empty(scene.GetPropertyValue(values).Elements);
            Assert.Null(scene.GetPropertyValue(ContentScene.PropertyFunctionPositions));
            scene.SetPropertyValue(values, new CollectionPropertyValue<ProPhotoColor>(new[] { red, blue }));
            scene.SetPropertyValue(ContentScene.PropertyFunctionPositions, new CollectionPropertyValue<Vector3D>(new[] { new Vector3D(1, 2, 0), new Vector3D(3, 2, 0) }));

            var effect = content.CreateObject(SceneEffectTypes.ColorType);
            var sceneRef = (ObjectRefPropertyDescriptor)SceneEffectTypes.ColorClass.GetPropertyDescriptionByIdentifier(SceneEffect.PropertyNameScene);
            effect.SetPropertyValue(sceneRef, scene);
            Assert.True(effect.Type.ContentClass.IsKindOf(SceneEffect.Class));
            Assert.Equal(1, scene.InternalReferenceCount);

            var runtime = RuntimeFor(ContentSceneTypes.ColorType, SceneEffectTypes.ColorType);
            var runtimeScene = runtime.EnforceInstance(effect).GetPropertyValue(sceneRef);
            Assert.Equal(scene.ID, runtimeScene.ID);
            Assert.Equal(new[] { red, blue }, runtimeScene.GetPropertyValue(values).Elements);
            Assert.Equal(3.0, runtimeScene.GetPropertyValue(ContentScene.PropertyFunctionPositions).Elements[1].X);
            Assert.Throws<ArgumentException>(() => SceneEffect.CreateType("x", "x", ContentScene.Class));
        }

        [Fact]
        public void CleanupRemovesOnlyObjectsThatNothingReaches()
        {
            var content = new DesignTimeContent("Show");
            var sequence = content.CreateObject(Sequence.Type);
            var cue = content.CreateObject(SequenceCue.Type);
            var loose = content.CreateObject(SequenceCue.Type);
            sequence.SetPropertyValue(Sequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(new[] { cue }));
            cue.Release();
            loose.Release();
            var removed = new List<Guid>();
            content.CleanupFinished += (s, e) => removed.AddRange(e.Items);

            content.Cleanup();

            Assert.Equal(new[] { loose.ID }, removed);
            Assert.Same(cue, content.Find(cue.ID));
            Assert.Null(content.Find(loose.ID));
        }

        [Fact]
        public void ACollectionWithAnEmptySlotIsEditedSavedAndLoadedBack()
        {
            var content = new DesignTimeContent("Show");
            var sequence = content.CreateObject(Sequence.Type);
            var first = content.CreateObject(SequenceCue.Type);
            var second = content.CreateObject(SequenceCue.Type);
            var cues = (ObjectRefCollectionDesignTimeProperty)sequence.GetProperty(Sequence.PropertyCues);
            cues.ReplaceCollection(new[] { null, first, second });

            Assert.Equal(1, cues.RemoveCollectionValue(first));
            var stored = new KeyframeAnimationTests.StoredProperty();
            Assert.True(cues.SavePersistentValue(stored));
            Assert.Equal(new[] { Guid.Empty.ToString(), second.ID.ToString() }, stored.Values);

            var copy = (ObjectRefCollectionDesignTimeProperty)content.CreateObject(Sequence.Type).GetProperty(Sequence.PropertyCues);
            Assert.True(copy.LoadPersistentValue(stored, out bool needsResolve));
            Assert.True(needsResolve && copy.ResolveValueString());
            Assert.Equal(cues.Value, copy.Value);
        }

        [Fact]
        public void PropertyChangeEventsSeeOldValueBeforeAndNewValueAfter()
        {
            var content = new DesignTimeContent("Show");
            var cue = content.CreateObject(SequenceCue.Type);
            var seen = new List<string>();
            content.PropertyChanging += (s, e) => seen.Add("changing " + e.Property.Value);
            content.PropertyChanged += (s, e) => seen.Add("changed " + e.Property.Value);

            cue.SetPropertyValue(SequenceCue.PropertyLength, 42L);
            cue.SetPropertyValue(SequenceCue.PropertyLength, 42L);

            Assert.Equal(new[] { "changing " + SequenceCue.PropertyLength.InitialValue, "changed 42" }, seen);
        }

        [Fact]
        public void FadeTimeValidatorKeepsTheFadeInAtTheLengthWhenTheItemShrinksBelowIt()
        {
            var content = new DesignTimeContent("Show");
            var validator = new FadeTimeValidator(content);
            var item = content.CreateObject(Torverex.Content.Model.Sequencer.ColorEffect2DSequenceItem.Type);
            item.SetPropertyValue(SequenceItem.PropertyLength, 100L);
            var fadeIn = content.CreateObject(FadeConfiguration.Type);
            fadeIn.SetPropertyValue(FadeConfiguration.PropertyLength, 12L);
            var fadeOut = content.CreateObject(FadeConfiguration.Type);
            fadeOut.SetPropertyValue(FadeConfiguration.PropertyLength, 8L);
            item.SetPropertyValue(SequenceItem.PropertyFadeInConfiguration, fadeIn);
            item.SetPropertyValue(SequenceItem.PropertyFadeOutConfiguration, fadeOut);

            item.SetPropertyValue(SequenceItem.PropertyLength, 10L);

            Assert.Equal(10L, fadeIn.GetPropertyValue(FadeConfiguration.PropertyLength));
            Assert.Equal(0L, fadeOut.GetPropertyValue(FadeConfiguration.PropertyLength));
            validator.Cleanup();
        }

        [Fact]
        public void FadeTimeValidatorFitsASharedFadeIntoEveryItemUsingIt()
        {
            var content = new DesignTimeContent("Show");
            var validator = new FadeTimeValidator(content);
            var fade = content.CreateObject(FadeConfiguration.Type);
            foreach (var (length, fadeProperty) in new[] { (100L, SequenceItem.PropertyFadeInConfiguration), (50L, SequenceItem.PropertyFadeInConfiguration), (100L, SequenceItem.PropertyFadeOutConfiguration), (10L, SequenceItem.PropertyFadeOutConfiguration) })
            {
                var item = content.CreateObject(Torverex.Content.Model.Sequencer.ColorEffect2DSequenceItem.Type);
                item.SetPropertyValue(SequenceItem.PropertyLength, length);
                item.SetPropertyValue(fadeProperty, fade);
            }

            fade.SetPropertyValue(FadeConfiguration.PropertyLength, 60L);

            Assert.Equal(10L, fade.GetPropertyValue(FadeConfiguration.PropertyLength));
            validator.Cleanup();
        }
    }
}
