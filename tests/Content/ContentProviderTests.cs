using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torverex.Content.AbstractionLayer;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Content;
using Torverex.Contracts.Content.Effects;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Threading;
using Xunit;

namespace Torverex.Tests.Content
{
    // sets the static MediaImagePropertyType.Instance.MediaManager (also set by BlocksActionPad(Slider)Tests) and uses MediaContentExchanger's static cloned model (MediaLibraryControllerTests)
    [Collection("IoC")]
    public class ContentProviderTests : IDisposable
    {
        private sealed class InlineSynchronizationTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action)
            {
                action();
            }
        }

        private sealed class ThreadSynchronizationTarget : ISynchronizationTarget
        {
            private readonly Action _before;

            public ThreadSynchronizationTarget(Action before)
            {
                _before = before;
            }

            public void ExecuteSynchronized(Action action)
            {
                var thread = new Thread(() => { _before(); action(); }) { IsBackground = true };
                thread.Start();
                thread.Join();
            }
        }

        private readonly string _root = Path.Combine(Path.GetTempPath(), "torverex-provider-" + Guid.NewGuid().ToString("N"));
        private readonly MediaManager _media;

        public ContentProviderTests()
        {
            ContentTestSetup.Prepare();

            Directory.CreateDirectory(_root);
            _media = new MediaManager(Path.Combine(_root, "lib"));
            MediaImagePropertyType.Instance.MediaManager = _media;
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private IMediaLibraryImageItemInternal ImportImage(string name)
        {
            string path = Path.Combine(_root, name + ".png");
            using (var bitmap = new Bitmap(6, 6, PixelFormat.Format32bppArgb))
            {
                bitmap.Save(path, ImageFormat.Png);
            }

            Guid folder = _media.CreatePath("Images", MediaFileType.Image);
            return (IMediaLibraryImageItemInternal)_media.Add(this, name, path, folder, MediaTopologyType.File, MediaFileType.Image);
        }

        private static DesignTimeContentObject ShowWithImageEffect(DesignTimeContent content, IMediaLibraryImageItemInternal image)
        {
            var effect = content.CreateObject(MediaImageEffect.Type);
            effect.SetPropertyValue(MediaImageEffect.PropertyImage, image);
            effect.SetPropertyValue(BaseContentClass.PropertyDisplayName, "Logo");
            var sequence = content.CreateObject(Sequence.Type);
            sequence.SetPropertyValue(BaseContentClass.PropertyIdentifier, "Intro");
            sequence.SetPropertyValue(Sequence.PropertyItems, new CollectionPropertyValue<DesignTimeContentObject>(new[] { effect }));
            return effect;
        }

        [Fact]
        public void DesignTimeContentProviderListsImageEffectsAndTheMediaTheyUse()
        {
            var image = ImportImage("logo");
            var content = new DesignTimeContent("Show");
            var effect = ShowWithImageEffect(content, image);
            var sync = new InlineSynchronizationTarget();
            var provider = new DesignTimeContentProvider(content, new MediaContentExchanger(content, _media, sync), sync);

            var imageEffect = provider.GetEffects<IImageEffect>().Single();
            Assert.Equal(effect.ID, imageEffect.Id);
            Assert.Equal(image.Id, imageEffect.MediaItemId);
            Assert.Equal("Logo", imageEffect.Name);
            Assert.True(provider.IsInUse(image.Id));
            Assert.False(provider.IsInUse(Guid.NewGuid()));

            // Removing the medium from the library lets go of it in the show.
            _media.Remove(this, image.Id);
            Assert.Null(effect.GetPropertyValue(MediaImageEffect.PropertyImage));
            Assert.False(provider.IsInUse(image.Id));
        }

        [Fact]
        public void EachSequenceItemPlacesOnlyItsOwnEffect()
        {
            var image = ImportImage("logo");
            var content = new DesignTimeContent("Show");
            Guid firstGroup = Guid.NewGuid();
            Guid secondGroup = Guid.NewGuid();
            DesignTimeContentObject Item(string name, long start, Guid group)
            {
                var effect = content.CreateObject(MediaImageEffect.Type);
                effect.SetPropertyValue(MediaImageEffect.PropertyImage, image);
                effect.SetPropertyValue(BaseContentClass.PropertyDisplayName, name);
                var item = content.CreateObject(Torverex.Content.Model.Sequencer.ColorEffect2DSequenceItem.Type);
                item.SetPropertyValue(SequenceItem.PropertyStart, start);
                item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyTarget, group.ToString());
                item.FindPropertyByIdentifier(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyEffect).SetValue(effect);
                return item;
            }
            var sequence = content.CreateObject(Sequence.Type);
            sequence.SetPropertyValue(Sequence.PropertyItems, new CollectionPropertyValue<DesignTimeContentObject>(new[] { Item("First", 100, firstGroup), Item("Second", 200, secondGroup) }));
            var sync = new InlineSynchronizationTarget();
            var provider = new DesignTimeContentProvider(content, new MediaContentExchanger(content, _media, sync), sync);

            var effects = provider.GetEffects<IImageEffect>().ToDictionary(e => e.Name);
            Assert.Equal(new TimeSpan(100 * 10), effects["First"].Start);
            Assert.Equal(firstGroup, effects["First"].TargetGroupId);
            Assert.Equal(new TimeSpan(200 * 10), effects["Second"].Start);
            Assert.Equal(secondGroup, effects["Second"].TargetGroupId);
        }

        [Fact]
        public void MediaContentExchangerSwapsTheImageOnApply()
        {
            var first = ImportImage("first");
            var second = ImportImage("second");
            var content = new DesignTimeContent("Show");
            var effect = ShowWithImageEffect(content, first);
            var exchanger = new MediaContentExchanger(content, _media, new InlineSynchronizationTarget());

            exchanger.ExchangeMedium(effect.ID, second.Id);
            Assert.Same(first, effect.GetPropertyValue(MediaImageEffect.PropertyImage));
            Assert.True(exchanger.Apply());

            Assert.Same(second, effect.GetPropertyValue(MediaImageEffect.PropertyImage));
            Assert.False(exchanger.Apply());
            Assert.Throws<ArgumentException>(() => exchanger.ExchangeMedium(effect.ID, Guid.NewGuid()));
        }

        [Fact]
        public void MediaContentExchangerApplyDoesNotDeadlockWhenTheTargetThreadChangesTheShow()
        {
            var first = ImportImage("first");
            var second = ImportImage("second");
            var content = new DesignTimeContent("Show");
            var effect = ShowWithImageEffect(content, first);
            var exchanger = new MediaContentExchanger(content, _media, new ThreadSynchronizationTarget(() => content.CreateObject(Sequence.Type)));

            exchanger.ExchangeMedium(effect.ID, second.Id);
            var apply = Task.Run(() => exchanger.Apply());

            Assert.True(apply.Wait(TimeSpan.FromSeconds(10)));
            Assert.Same(second, effect.GetPropertyValue(MediaImageEffect.PropertyImage));
        }
    }
}
