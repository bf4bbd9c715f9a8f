/*
 * Stores a blended effect's settings as typed properties inside a per-object "Blended" property
 * namespace of a key-value repository. The constructor creates that namespace and throws if it
 * cannot. Each property getter looks its key up and falls back to a default when the key is
 * absent. Each setter either stages a new value on an existing property or, on first write,
 * creates the property with the matching stored type. UpdatePropertyValues copies values from a
 * design-time content object into these properties, choosing which ones by the object's content
 * class. CreateNamespace(string) opens further namespaces on the same object, as TransformEffect
 * does.
 */
using Torverex.Content.Model;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Base.Utils;
using System;
using Torverex.Content;
using Torverex.Contracts.Internal.TypeDefinitions;
using Torverex.Sympholight.RedisKeyValueStore;

namespace Torverex.OldRenderEngine.Repository
{
    public abstract partial class BlendedEffect : StoredObject
    {
        /// <summary>
        /// Name of the namespace the constructor opens for every instance; the keys below are
        /// stored inside it.
        /// </summary>
        public static readonly string DefaultNamespace = "Blended";
        /// <summary>
        /// Keys within the config namespace under which the properties of this class store their
        /// values.
        /// </summary>
        public static readonly string LengthProperty = "Repository.Blended.EffectLength";
        public static readonly string OffsetProperty = "Repository.Blended.EffectOffset";
        public static readonly string ArrangementProperty = "Repository.Blended.Arrangement";
        public static readonly string PriorityProperty = "Repository.Blended.LayoutOrder";
        public static readonly string TargetGroupIdProperty = "Repository.Blended.TargetGroupId";
        public static readonly string OpacityProperty = "Repository.Blended.Arragement.Opacity";
        public static readonly string IsDisabledProperty = "Repository.Blended.Arragement.IsDisabled";
        public static readonly string IsPreviewEnabled = "Repository.Intersect.Arragement.IsPreview";

        /// <summary>
        /// Namespace that all getters and setters read and write. It is filled by the constructor's
        /// out argument, and it is protected so subclasses such as VideoEffect keep their own keys
        /// in the same place.
        /// </summary>
        protected IStoredPropertyNamespace _configNamespace;
        /// <summary>
        /// The factories are kept so that CreateNamespace(string) can open more namespaces after
        /// construction.
        /// </summary>
        protected IStoredPropertyFactory _propertyFactory;
        protected IStoredPropertySetFactory _propertySetFactory;

        public BlendedEffect(
            IStoredRepositoryAccessor database,
            string repositoryIdentifier,
            string type,
            string identifier,
            IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory)
            : base(database, propertyFactory, repositoryIdentifier, type, identifier)
        {
            // Every property accessor dereferences _configNamespace, so a failure here aborts
            // construction instead of leaving an unusable instance.
            if (!(CreateNamespace(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier, DefaultNamespace, out _configNamespace)))
            {
                throw new InvalidOperationException("Unable to create namespace.");
            }
            _propertyFactory = propertyFactory;
            _propertySetFactory = propertySetFactory;
        }

        /// <summary>
        /// Reads as 0 until a value has been written. Setting stages the value on an existing
        /// property; on the first write it creates an Int-typed property instead.
        /// EffectRepositoryContentObserver calls CommitPendingChanges after such writes.
        /// </summary>
        public long EffectLength
        {
            get
            {
                IStoredProperty<long> property;
                return _configNamespace.TryGetProperty(LengthProperty, out property) ? property.Value : default(long);
            }
            set
            {
                IStoredProperty<long> property;
                if (_configNamespace.TryGetProperty(LengthProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Int.Identifier, LengthProperty, value);
                }
            }
        }

        /// <summary>
        /// Same read-default and stage-or-create pattern as EffectLength, stored under
        /// OffsetProperty; reads as 0 when unset.
        /// </summary>
        public long EffectOffset
        {
            get
            {
                IStoredProperty<long> property;
                return _configNamespace.TryGetProperty(OffsetProperty, out property) ? property.Value : default(long);
            }
            set
            {
                IStoredProperty<long> property;
                if (_configNamespace.TryGetProperty(OffsetProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Int.Identifier, OffsetProperty, value);
                }
            }
        }

        /// <summary>
        /// Stored under the key that PriorityProperty names; reads as 0 when unset.
        /// </summary>
        public long Priority
        {
            get
            {
                IStoredProperty<long> property;
                return _configNamespace.TryGetProperty(PriorityProperty, out property) ? property.Value : default(long);
            }
            set
            {
                IStoredProperty<long> property;
                if (_configNamespace.TryGetProperty(PriorityProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Int.Identifier, PriorityProperty, value);
                }
            }
        }

        /// <summary>
        /// Numeric repository id of the target channel group, which UpdatePropertyValues derives
        /// from the group's Guid; reads as 0 when unset.
        /// </summary>
        public long TargetGroupId
        {
            get
            {
                IStoredProperty<long> property;
                return _configNamespace.TryGetProperty(TargetGroupIdProperty, out property) ? property.Value : default(long);
            }
            set
            {
                IStoredProperty<long> property;
                if (_configNamespace.TryGetProperty(TargetGroupIdProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Int.Identifier, TargetGroupIdProperty, value);
                }
            }
        }

        /// <summary>
        /// Unlike the long properties, an unset opacity reads as 1 rather than 0. The first write
        /// creates a Double-typed property.
        /// </summary>
        public double Opacity
        {
            get
            {
                IStoredProperty<double> property;
                return _configNamespace.TryGetProperty(OpacityProperty, out property) ? property.Value : 1;
            }
            set
            {
                IStoredProperty<double> property;
                if (_configNamespace.TryGetProperty(OpacityProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Double.Identifier, OpacityProperty, value);
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so an absent property reads as false; an effect that has
        /// never been written counts as enabled.
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                IStoredProperty<bool> property;
                return _configNamespace.TryGetProperty(IsDisabledProperty, out property) && property.Value;
            }
            set
            {
                IStoredProperty<bool> property;
                if (_configNamespace.TryGetProperty(IsDisabledProperty, out property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Bool.Identifier, IsDisabledProperty, value);
                }
            }
        }

        /// <summary>
        /// Reads as false when the key is absent; the first write creates a Bool-typed property
        /// under the key IsPreviewEnabled.
        /// </summary>
        public bool IsPreview
        {
            get
            {
                return _configNamespace.TryGetProperty(IsPreviewEnabled, out IStoredProperty<bool> property) && property.Value;
            }
            set
            {
                if (_configNamespace.TryGetProperty(IsPreviewEnabled, out IStoredProperty<bool> property))
                {
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty(StoredPropertyType.Bool.Identifier, IsPreviewEnabled, value);
                }
            }
        }

        /// <summary>
        /// Opens an additional named namespace on this same repository object, using the stored
        /// factories and the base object's identifiers. It throws if the namespace cannot be
        /// created, so callers such as TransformEffect always receive a namespace.
        /// </summary>
        public IStoredPropertyNamespace CreateNamespace(string name)
        {
            IStoredPropertyNamespace newNamespace;
            if (!CreateNamespace(Database, _propertyFactory, _propertySetFactory, RepositoryIdentifier, ObjectIdentifier, name, out newNamespace))
            {
                throw new InvalidOperationException("Unable to create namespace.");
            }
            return newNamespace;
        }

        /// <summary>
        /// Base lifecycle hooks; both overrides do nothing in this class.
        /// </summary>
        public override void Initialize()
        {
        }

        public override void OnObjectCommand(string command)
        {
        }

        /// <summary>
        /// The class checks are independent ifs, not else-ifs, so every check that matches is
        /// applied in order. If a class matched both the 2D and 3D checks, the 3D arrangement would
        /// be written last and win. The opacity check sits outside the SequenceItem block, so it
        /// also runs for objects that are not sequence items. Classes that match nothing leave the
        /// effect unchanged.
        /// </summary>
        public virtual void UpdatePropertyValues(DesignTimeContentObject effect)
        {
            ContentClass cc = effect.Type.ContentClass;
            if (cc.IsKindOf(SequenceItem.Class))
            {
                EffectLength = effect.GetPropertyValue(SequenceItem.PropertyLength);
                EffectOffset = effect.GetPropertyValue(SequenceItem.PropertyOffset);
                // The content model stores an enabled flag, and this property stores its inverse;
                // for example, IsEnabled true gives IsDisabled false.
                IsDisabled = !effect.GetPropertyValue(SequenceItem.PropertyIsEnabled);
                if (cc.IsKindOf(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.Class))
                {
                    // Guid.Parse throws if the target value is not a valid Guid string. The parsed
                    // Guid is turned into the numeric id stored in TargetGroupId.
                    var targetGroupGuid = Guid.Parse(effect.GetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyTarget));
                    TargetGroupId = RepositoryIdHelper.GetIdentifierFromGuid(targetGroupGuid);
                }
                if (cc.IsKindOf(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.Class))
                {
                    var position = effect.GetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertyPosition);
                    var size = effect.GetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertySize);
                    double angle = effect.GetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertyAngle);
                    // A 2D item has no depth or pitch, so Z position, Z size and the two middle
                    // rotation slots are 0. The single angle fills the last slot.
                    EffectArragement = new LayoutItemArrangement(position.X, position.Y, 0, size.X, size.Y, 0, 0, 0, angle);
                }
                if (cc.IsKindOf(Torverex.Content.Model.Sequencer.ChannelGroupEffect3DSequenceItem.Class))
                {
                    var position = effect.GetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect3DSequenceItem.PropertyPosition);
                    var size = effect.GetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect3DSequenceItem.PropertySize);
                    double pan = effect.GetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect3DSequenceItem.PropertyPan);
                    double tilt = effect.GetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect3DSequenceItem.PropertyTilt);
                    double roll = effect.GetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect3DSequenceItem.PropertyRoll);
                    // The rotation slots receive tilt, then pan, then roll. These are the same
                    // slots the 2D call fills with 0, 0 and angle.
                    EffectArragement = new LayoutItemArrangement(position.X, position.Y, position.Z, size.X, size.Y, size.Z, tilt, pan, roll);
                }
            }
            if (cc.IsKindOf(Torverex.Content.Model.BlendedEffect.Class))
            {
                Opacity = effect.GetPropertyValue(Torverex.Content.Model.BlendedEffect.PropertyOpacity);
            }
        }
    }
}
