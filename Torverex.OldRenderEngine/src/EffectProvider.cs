/*
 * Runtime effect objects that follow a per-frame cycle: property changes store state, Prepare
 * readies an effect for a time, Render produces a ValueBuffer, and AfterUpdate releases what
 * Prepare referenced. PositionMappingEffect holds a child effect taken from a named property. It
 * maps its own size and target positions lazily, pushes the mapped values to the child only when
 * they changed, and keeps a reference to the child from Prepare until AfterUpdate.
 * LayeredRenderEffect starts from its child as a background, or from a cleared buffer, and hands
 * that buffer through each EffectLayerInstance; a layer applies its effect only inside its time
 * window. The remaining classes allocate buffers from a ValueBufferManager and fill them.
 * DecolorizeRgbwEffect does this by turning an RGBW render into clamped intensities.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine
{
    /// <summary>
    /// Base for effects without a child. Prepare and AfterUpdate do nothing unless overridden, and
    /// IEffect.Type is answered from the runtime object's Type.
    /// </summary>
    internal abstract class SimpleEffect : RuntimeContentObject, IEffect
    {
        #region Construction/Destruction
        protected SimpleEffect(RuntimeContent content, ContentObjectType type, Guid id, Object tag) :
            base(content, type, id, tag)
        {
        }
        #endregion

        #region Class interface
        public virtual void Prepare(Int64 time, Int64 length)
        {
        }
        #endregion

        #region Methods
        public virtual void AfterUpdate()
        {
        }
        #endregion

        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }
    }

    /// <summary>
    /// One layer of a LayeredRenderEffect. It caches start, length and the enabled flag from its
    /// properties, keeps the SEE effect it wraps along with the size and positions last given to
    /// it, and decides each frame whether that effect is active. State changes go through syncRoot,
    /// so property updates, geometry updates and preparation do not interleave.
    /// </summary>
    internal sealed class EffectLayerInstance<TPosition, TValue> : RuntimeContentObject
    {
        #region Delegated
        /// <summary>
        /// Shared empty array used when the animation list is null or empty, so UpdateAnimations
        /// never sees a null array.
        /// </summary>
        private readonly WXE[] noAnimations;
        private readonly Object syncRoot;
        private WXE[] animations;
        private SEE<TPosition, TValue> effect;
        private Boolean isEnabled;
        private Int64 length;
        private TPosition[] targetPositions;
        /// <summary>
        /// hasTargetPositions and hasSize record whether a value was ever supplied, so a later
        /// SetEffect knows whether there is anything to replay onto a new effect.
        /// </summary>
        private Boolean hasTargetPositions;
        /// <summary>
        /// Effect chosen by the last PrepareLayer. It is null when the frame falls outside the
        /// layer's window or no effect is set, and then RenderLayer passes the buffer through.
        /// </summary>
        private SEE<TPosition, TValue> activeEffect;
        private Int64 activeLength;
        /// <summary>
        /// Frame time relative to start; it is kept with activeLength, fixed at prepare time, so
        /// RenderLayer uses the same pair even if the length property changes before rendering.
        /// </summary>
        private Int64 localTime;
        private TPosition size;
        private Boolean hasSize;
        private Int64 start;
        #endregion

        #region Construction/Destruction
        public EffectLayerInstance(RuntimeContent content, Guid id, ContentObjectType type, Object tag) :
            base(content, type, id, tag)
        {
            noAnimations = new WXE[0];
            syncRoot = new Object();
            animations = noAnimations;
            // Initial values are read from the properties here; later changes arrive through
            // OnPropertyChanged.
            length = GetPropertyValue<Int64, Int64>(EffectLayer.PropertyLength);
            isEnabled = GetPropertyValue<Boolean, Boolean>(EffectLayer.PropertyIsEnabled);

            start = GetPropertyValue<Int64, Int64>(EffectLayer.PropertyStart);
        }
        #endregion

        #region Methods
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            lock (syncRoot)
            {
                // Start, length, enabled and animations are matched by description, and the effect
                // by identifier. The first match wins, and unmatched properties only reach the
                // base handler.
                var isStart = property.Description == EffectLayer.PropertyStart;
                var isLength = property.Description == EffectLayer.PropertyLength;
                var isEnabledProperty = property.Description == EffectLayer.PropertyIsEnabled;

                if (isStart)
                {
                    start = ((RuntimeProperty<Int64>)property).Value;
                }
                else if (isLength)
                {
                    length = ((RuntimeProperty<Int64>)property).Value;
                }
                else if (isEnabledProperty)
                {
                    isEnabled = ((RuntimeProperty<Boolean>)property).Value;
                }
                else if (property.Description == Animation.PropertyAnimator.PropertyAnimations)
                {
                    // The whole array is replaced rather than edited, so UpdateAnimations always
                    // iterates a complete list.
                    animations = CollectAnimations(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
                }
                else if (property.Description.Identifier == OYE.H(10916))
                {
                    // A value that is not SEE<TPosition, TValue> becomes null through the as cast,
                    // which clears the layer's effect.
                    SetEffect(property.Value as SEE<TPosition, TValue>);
                }
            }
        }

        /// <summary>
        /// Records the size even when no effect is set, so SetEffect can replay it later. A null
        /// effect casts to null and the method returns early, but a set effect must implement
        /// IPositionDependentEffect&lt;TPosition&gt; because the direct cast throws otherwise.
        /// </summary>
        internal void ApplySize(TPosition newSize)
        {
            lock (syncRoot)
            {
                size = newSize;
                hasSize = true;

                var positionDependent = (IPositionDependentEffect<TPosition>)effect;

                if (positionDependent == null)
                {
                    return;
                }

                positionDependent.UpdateSize(newSize);
            }
        }

        /// <summary>
        /// Same pattern as ApplySize for target positions; the array is stored by reference.
        /// </summary>
        internal void ApplyTargetPositions(TPosition[] positions)
        {
            lock (syncRoot)
            {
                targetPositions = positions;
                hasTargetPositions = true;

                var positionDependent = (IPositionDependentEffect<TPosition>)effect;

                if (positionDependent == null)
                {
                    return;
                }

                positionDependent.UpdateTargetPositions(positions);
            }
        }

        /// <summary>
        /// Chooses the active effect for a frame. With start 1000 and length 500, time 1200 gives
        /// localTime 200 and activates the effect. Time 1500 gives localTime 500 and leaves it
        /// inactive, because the window is half-open. UpdateAnimations runs before the effect's own
        /// Prepare.
        /// </summary>
        internal void PrepareLayer(Int64 time, Int64 totalLength)
        {
            lock (syncRoot)
            {
                // Cleared first so a frame outside the window never reuses the previous frame's
                // effect.
                activeEffect = null;

                var current = effect;

                if (current != null)
                {
                    localTime = (time - start);
                    activeLength = length;

                    if ((0 <= localTime) &&
                        (localTime < activeLength))
                    {
                        activeEffect = current;

                        UpdateAnimations();

                        ((IEffect)activeEffect).Prepare(localTime, activeLength);
                    }
                }
            }
        }

        /// <summary>
        /// Takes one reference on the incoming buffer. When the layer is active, that reference is
        /// released in the finally block and the buffer returned by P is passed on instead, so P
        /// must return a buffer carrying its own reference, as PostRenderEffect.P does by adding
        /// one to its target. When the layer is disabled or inactive (the is test also fails for
        /// null), the buffer is returned untouched.
        /// </summary>
        internal ValueBuffer<TValue> RenderLayer(ValueBuffer<TValue> buffer, Int64 position, Int64 totalLength, Int32 startChannel, Int32 channelCount)
        {
            var isActive = isEnabled && activeEffect is SEE<TPosition, TValue>;

            if (!isActive)
            {
                return buffer;
            }

            try
            {
                return activeEffect.P(localTime, activeLength, startChannel, buffer);
            }
            finally
            {
                buffer.Release();
            }
        }

        /// <summary>
        /// Stores the new effect, releases it once, and replays any size and then positions already
        /// received, so a newly attached effect starts with the layer's current geometry.
        /// </summary>
        private void SetEffect(SEE<TPosition, TValue> newEffect)
        {
            lock (syncRoot)
            {
                effect = newEffect;

                if (effect != null)
                {
                    ((IRuntimeContentObject)effect).Release();

                    var applySize = hasSize;
                    var applyPositions = hasTargetPositions;

                    if (applySize)
                    {
                        ((IPositionDependentEffect<TPosition>)effect).UpdateSize(size);
                    }

                    if (applyPositions)
                    {
                        ((IPositionDependentEffect<TPosition>)effect).UpdateTargetPositions(targetPositions);
                    }
                }
            }
        }

        /// <summary>
        /// Filters the objects down to WXE instances, keeping their order. Null or empty input
        /// yields the shared noAnimations array; input with no WXE entries yields a new empty
        /// array.
        /// </summary>
        private WXE[] CollectAnimations(IList<RuntimeContentObject> objects)
        {
            if (objects != null)
            {
                Int32 count = objects.Count;

                if (count > 0)
                {
                    List<WXE> result = new List<WXE>(count);

                    for (Int32 i = 0; i < count; i++)
                    {
                        WXE animation = objects[i] as WXE;

                        if (animation != null)
                        {
                            result.Add(animation);
                        }
                    }

                    return result.ToArray();
                }
            }

            return noAnimations;
        }

        /// <summary>
        /// Acts only while an effect is active, passing localTime to each WXE through QA. Taking
        /// syncRoot again from PrepareLayer is allowed because C# locks are re-entrant on the same
        /// thread.
        /// </summary>
        private void UpdateAnimations()
        {
            lock (syncRoot)
            {
                if (activeEffect != null)
                {
                    Int32 count = animations.Length;

                    for (Int32 i = 0; i < count; i++)
                    {
                        animations[i].QA(localTime);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Renders a stack of layers over a background. The mapped child, stored under the property
    /// named by LayeredEffect.PropertyNameBackground, supplies the starting buffer when the
    /// background switch is on. The mapped size and positions are forwarded to each layer once
    /// after they change, and each layer holds one reference from OnPrepared until OnReleasing.
    /// </summary>
    internal sealed class LayeredRenderEffect<TPosition, TValue> : IdentityMappedEffect<TPosition>, IRenderEffect<TPosition, TValue>
    {
        private readonly ValueBufferManager<TValue> bufferManager;

        private Boolean isBackgroundEnabled;

        /// <summary>
        /// positionsApplied and sizeApplied track whether the current layers already received the
        /// current mapped positions and size. Both are cleared when mapping changes or the layer
        /// list is replaced.
        /// </summary>
        private Boolean positionsApplied;

        private IList<EffectLayerInstance<TPosition, TValue>> layers;

        private Boolean sizeApplied;

        /// <summary>
        /// layers is the current list from the property, while preparedLayers is the list
        /// referenced during the frame and released in OnReleasing. A replacement mid-frame
        /// therefore does not change which layers get released.
        /// </summary>
        private IList<EffectLayerInstance<TPosition, TValue>> preparedLayers;

        #region Construction/Destruction
        public LayeredRenderEffect(Guid id, RuntimeContent content, ContentObjectType type, ValueBufferManager<TValue> manager, Object tag) :
            base(content, type, id, LayeredEffect.PropertyNameBackground, tag)
        {
            bufferManager = manager;
        }
        #endregion

        #region Class interface
        /// <summary>
        /// Starts from the background render when there is a background and the switch is on.
        /// Otherwise it starts from a new buffer with every channel set to default(TValue), for
        /// example zero for numeric types.
        /// </summary>
        public ValueBuffer<TValue> Render(Int64 position, Int64 length, Int32 startChannel, Int32 channelCount)
        {
            var background = PreparedEffect as IRenderEffect<TPosition, TValue>;
            Boolean useBackground = background != null && isBackgroundEnabled;

            ValueBuffer<TValue> result;

            if (useBackground)
            {
                result
                    = background.Render(position, length, startChannel, channelCount);
            }
            else
            {
                result = bufferManager.AllocateBuffer(channelCount);

                for (Int32 x = 0; x < channelCount; x++)
                {
                    result.Data[x] = default(TValue);
                }
            }

            // Each layer's returned buffer is passed to the next one; the loop stops if the
            // background returned null.
            for (Int32 x = 0; preparedLayers != null && x < preparedLayers.Count && result != null; x++)
            {
                result = preparedLayers[x].RenderLayer(result, position, length, startChannel, channelCount);
            }

            return result;
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            // The background switch is read from the specification at initialization; afterwards
            // only OnEffectPropertyChanged updates it.
            isBackgroundEnabled = specification.GetPropertyValue<Boolean, Boolean>(LayeredEffect.PropertyIsBackgroundEnabled);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called by the base for every property other than the background effect property. Layers
        /// are matched by identifier and the background switch by description.
        /// </summary>
        protected override void OnEffectPropertyChanged(RuntimeProperty property)
        {
            var isLayers = property.Description.Identifier == LayeredEffect.PropertyNameLayers;
            var isBackgroundSwitch = property.Description == LayeredEffect.PropertyIsBackgroundEnabled;

            if (isLayers)
            {
                SetLayers(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
            }
            else if (isBackgroundSwitch)
            {
                isBackgroundEnabled = ((RuntimeProperty<Boolean>)property).Value;
            }
        }

        /// <summary>
        /// Clearing sizeApplied makes the next OnPrepared push the newly mapped size to every
        /// layer. The base calls this from Prepare before OnPrepared runs.
        /// </summary>
        protected override void OnSizeMapped()
        {
            sizeApplied = false;

            base.OnSizeMapped();
        }

        /// <summary>
        /// Likewise makes the next OnPrepared push the newly mapped positions to every layer.
        /// </summary>
        protected override void OnPositionsMapped()
        {
            positionsApplied = false;

            base.OnPositionsMapped();
        }

        /// <summary>
        /// Runs at the end of the base Prepare, under its lock and after the background child is
        /// prepared. Each layer gets one AddReference, matched by one Release in OnReleasing, then
        /// size and positions only if they are not yet applied, then PrepareLayer for the frame
        /// time.
        /// </summary>
        protected override void OnPrepared(Int64 time, Int64 length)
        {
            if (layers != null)
            {
                Int32 count = layers.Count;

                for (Int32 i = 0; i < count; i++)
                {
                    EffectLayerInstance<TPosition, TValue> layer = layers[i];

                    layer.AddReference();

                    if (!sizeApplied)
                    {
                        layer.ApplySize(MappedSize);
                    }

                    if (!positionsApplied)
                    {
                        layer.ApplyTargetPositions(MappedPositions);
                    }

                    layer.PrepareLayer(time, length);
                }
            }

            // The flags are set after the loop, so every layer in the list has received the
            // values. With a null layer list the flags are still set and preparedLayers becomes
            // null.
            preparedLayers = layers;
            positionsApplied = true;
            sizeApplied = true;
        }

        /// <summary>
        /// Called from AfterUpdate after the background child is released. It gives back the
        /// per-frame layer references and clears preparedLayers, so a second call does nothing
        /// here.
        /// </summary>
        protected override void OnReleasing()
        {
            if (preparedLayers != null)
            {
                Int32 count = preparedLayers.Count;

                for (Int32 i = 0; i < count; i++)
                {
                    preparedLayers[i].Release();
                }

                preparedLayers = null;
            }

            base.OnReleasing();
        }

        /// <summary>
        /// Keeps only EffectLayerInstance entries, in order, and releases each kept layer once. A
        /// null list leaves layers and flags unchanged. Any non-null list, even an empty one,
        /// replaces the layers and forces size and positions to be pushed again.
        /// </summary>
        private void SetLayers(IList<RuntimeContentObject> objects)
        {
            if (objects != null)
            {
                Int32 count = objects.Count;
                List<EffectLayerInstance<TPosition, TValue>> result = new List<EffectLayerInstance<TPosition, TValue>>(count);

                for (Int32 i = 0; i < count; i++)
                {
                    EffectLayerInstance<TPosition, TValue> layer = objects[i] as EffectLayerInstance<TPosition, TValue>;

                    if (layer != null)
                    {
                        result.Add(layer);
                        layer.Release();
                    }
                }

                layers = result;

                positionsApplied = false;
                sizeApplied = false;
            }
        }
        #endregion

        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }
    }

    /// <summary>
    /// Position mapping without transformation: the child receives the same size value and the same
    /// positions array instance.
    /// </summary>
    internal abstract class IdentityMappedEffect<TPosition> : PositionMappingEffect<TPosition, TPosition>
    {
        #region Construction/Destruction
        protected IdentityMappedEffect(RuntimeContent content, ContentObjectType type, Guid id, String effectPropertyName, Object tag) :
            base(content, type, id, effectPropertyName, tag)
        {
        }
        #endregion

        #region Methods
        protected sealed override TPosition MapSize(TPosition size)
        {
            return size;
        }

        protected sealed override TPosition[] MapPositions(TPosition[] positions)
        {
            return positions;
        }
        #endregion

    }

    /// <summary>
    /// Wraps a child effect stored in the property named by effectPropertyName and converts
    /// TPosition geometry to TMapped for it. Size and positions are mapped lazily in Prepare and
    /// pushed to the child only when freshly mapped or when the child was replaced. A pair of
    /// mapped and applied flags tracks each value.
    /// </summary>
    internal abstract class PositionMappingEffect<TPosition, TMapped> : RuntimeContentObject, IPositionDependentEffect<TPosition>, IEffect
    {
        #region Delegated
        private readonly String effectPropertyName;
        private readonly Object syncRoot;
        private IPositionDependentEffect<TMapped> effect;
        /// <summary>
        /// A mapped flag means the cached value matches the last input; an applied flag means the
        /// current child has received that cached value.
        /// </summary>
        private Boolean positionsApplied;
        private Boolean positionsMapped;
        private Boolean sizeApplied;
        private Boolean sizeMapped;
        private TPosition[] targetPositions;
        private TPosition size;
        /// <summary>
        /// Child captured by the last Prepare and referenced until AfterUpdate; subclasses render
        /// from this rather than from the live property value.
        /// </summary>
        private IPositionDependentEffect<TMapped> preparedEffect;
        private TMapped[] mappedPositions;
        private TMapped mappedSize;
        #endregion

        #region Construction/Destruction
        protected PositionMappingEffect(RuntimeContent content, ContentObjectType type, Guid id, String propertyName, Object tag) :
            base(content, type, id, tag)
        {
            syncRoot = new Object();
            effectPropertyName = propertyName;
        }
        #endregion

        #region Class interface
        public IPositionDependentEffect<TMapped> PreparedEffect
        {
            get { return preparedEffect; }
            private set { preparedEffect = value; }
        }

        public TMapped[] MappedPositions
        {
            get { return mappedPositions; }
            private set { mappedPositions = value; }
        }

        public TMapped MappedSize
        {
            get { return mappedSize; }
            private set { mappedSize = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Stores the positions and marks them for remapping; the child is not updated until the
        /// next Prepare.
        /// </summary>
        public void UpdateTargetPositions(TPosition[] positions)
        {
            lock (syncRoot)
            {
                targetPositions = positions;

                ResetPositions();
            }
        }

        /// <summary>
        /// Stores the size and defers mapping to the next Prepare.
        /// </summary>
        public void UpdateSize(TPosition size)
        {
            lock (syncRoot)
            {
                this.size = size;

                ResetSize();
            }
        }

        /// <summary>
        /// Order matters here. Size and positions are mapped and pushed first, so the child is
        /// prepared with current geometry. The child is then prepared and referenced,
        /// PreparedEffect is set, and OnPrepared lets subclasses prepare their own parts under the
        /// same lock.
        /// </summary>
        public void Prepare(Int64 time, Int64 length)
        {
            lock (syncRoot)
            {
                PrepareSize();
                PreparePositions();

                if (effect != null)
                {
                    ((IEffect)effect).Prepare(time, length);
                    ((IRuntimeContentObject)effect).AddReference();
                }

                PreparedEffect = effect;

                OnPrepared(time, length);
            }
        }

        /// <summary>
        /// Counterpart of Prepare: it releases the reference Prepare added, clears PreparedEffect
        /// and calls OnReleasing. A second call releases nothing further in this class.
        /// </summary>
        public void AfterUpdate()
        {
            if (PreparedEffect != null)
            {
                ((IEffect)PreparedEffect).AfterUpdate();
                ((IRuntimeContentObject)PreparedEffect).Release();
                PreparedEffect = null;
            }

            OnReleasing();
        }

        /// <summary>
        /// Forces MapPositions to run again on the next Prepare with the stored positions.
        /// </summary>
        protected void InvalidatePositions()
        {
            lock (syncRoot)
            {
                ResetPositions();
            }
        }

        /// <summary>
        /// Forces MapSize to run again on the next Prepare with the stored size.
        /// </summary>
        protected void InvalidateSize()
        {
            lock (syncRoot)
            {
                ResetSize();
            }
        }

        /// <summary>
        /// Sealed so the child property is always handled here; subclasses see every other property
        /// through OnEffectPropertyChanged.
        /// </summary>
        protected sealed override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            lock (syncRoot)
            {
                if (property.Description.Identifier == effectPropertyName)
                {
                    // Clearing the applied flags makes the next Prepare push the cached mapped
                    // size and positions to the new child without remapping them.
                    effect = (IPositionDependentEffect<TMapped>)property.Value;
                    SafeRelease((IRuntimeContentObject)effect);

                    sizeApplied = false;
                    positionsApplied = false;
                }
                else
                {
                    OnEffectPropertyChanged(property);
                }
            }
        }

        protected virtual void OnEffectPropertyChanged(RuntimeProperty property)
        {
        }

        protected virtual void OnPrepared(Int64 time, Int64 length)
        {
        }

        protected virtual void OnReleasing()
        {
        }

        protected virtual void OnSizeMapped()
        {
        }

        protected virtual void OnPositionsMapped()
        {
        }

        protected abstract TMapped MapSize(TPosition size);

        protected abstract TMapped[] MapPositions(TPosition[] positions);

        /// <summary>
        /// Clears the cached positions as well as the flag, whereas ResetSize keeps the cached size
        /// until it is remapped.
        /// </summary>
        private void ResetPositions()
        {
            MappedPositions = null;
            positionsMapped = false;
        }

        private void ResetSize()
        {
            sizeMapped = false;
        }

        /// <summary>
        /// Maps only when invalidated, then notifies subclasses through OnSizeMapped. It pushes the
        /// value when it is new or the child changed. With no child, sizeApplied stays false, so a
        /// child attached later still gets the value.
        /// </summary>
        private void PrepareSize()
        {
            if (!sizeMapped)
            {
                MappedSize = MapSize(size);
                sizeMapped = true;
                sizeApplied = false;

                OnSizeMapped();
            }

            if (!sizeApplied && effect != null)
            {
                effect.UpdateSize(MappedSize);
                sizeApplied = true;
            }
        }

        /// <summary>
        /// Same two steps for positions. MapPositions receives null if no positions were ever
        /// supplied.
        /// </summary>
        private void PreparePositions()
        {
            if (!positionsMapped)
            {
                MappedPositions = MapPositions(targetPositions);
                positionsMapped = true;
                positionsApplied = false;

                OnPositionsMapped();
            }

            if (!positionsApplied && effect != null)
            {
                effect.UpdateTargetPositions(MappedPositions);
                positionsApplied = true;
            }
        }
        #endregion

        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }
    }

    /// <summary>
    /// Render effect over a mapped child that allocates a buffer per call and lets the subclass
    /// fill it through RenderInto. A false result makes Render return null instead of the buffer.
    /// </summary>
    internal abstract class AllocatingRenderEffect<TPosition, TValue> : IdentityMappedEffect<TPosition>, IRenderEffect<TPosition, TValue>
    {
        private readonly ValueBufferManager<TValue> bufferManager;

        #region Construction/Destruction
        protected AllocatingRenderEffect(RuntimeContent content, ContentObjectType type, Guid id, ValueBufferManager<TValue> manager, String effectPropertyName, Object tag) :
            base(content, type, id, effectPropertyName, tag)
        {
            if (manager == null)
            {
                throw new ArgumentNullException(OYE.H(10929));
            }

            bufferManager = manager;
        }
        #endregion

        #region Class interface
        public ValueBuffer<TValue> Render(Int64 position, Int64 length, Int32 startChannel, Int32 channelCount)
        {
            ValueBuffer<TValue> buffer = bufferManager.AllocateBuffer(channelCount);

            if (RenderInto(position, length, startChannel, buffer))
            {
                return buffer;
            }

            return null;
        }
        #endregion

        #region Methods
        protected abstract Boolean RenderInto(Int64 position, Int64 length, Int32 startChannel, ValueBuffer<TValue> buffer);
        #endregion

        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }
    }

    /// <summary>
    /// Render effect without a child that offers size and position updates through virtual hooks.
    /// The default RenderInto returns false, so Render yields null until a subclass overrides it.
    /// </summary>
    internal abstract class SimpleRenderEffect<TPosition, TValue> : SimpleEffect, IRenderEffect<TPosition, TValue>
    {
        private readonly ValueBufferManager<TValue> bufferManager;
        private Boolean hasSize;
        private TPosition size;

        #region Construction/Destruction
        protected SimpleRenderEffect(RuntimeContent content, ContentObjectType type, Guid id, ValueBufferManager<TValue> manager, Object tag) :
            base(content, type, id, tag)
        {
            if (manager == null)
            {
                throw new ArgumentNullException(OYE.H(10929));
            }

            bufferManager = manager;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Positions are forwarded on every call without comparison.
        /// </summary>
        public void UpdateTargetPositions(TPosition[] positions)
        {
            OnTargetPositionsChanged(positions);
        }

        public void UpdateSize(TPosition size)
        {
            // OnSizeChanged fires for the first size and afterwards only when Equals reports a
            // different value. For example, sizes A, A, B trigger it twice.
            if (!hasSize || !this.size.Equals(size))
            {
                hasSize = true;
                this.size = size;

                OnSizeChanged(size);
            }
        }

        public virtual ValueBuffer<TValue> Render(Int64 position, Int64 length, Int32 startChannel, Int32 channelCount)
        {
            ValueBuffer<TValue> buffer = bufferManager.AllocateBuffer(channelCount);

            if (!RenderInto(position, length, startChannel, buffer))
            {
                return null;
            }

            return buffer;
        }

        protected virtual Boolean RenderInto(Int64 position, Int64 length, Int32 startChannel, ValueBuffer<TValue> buffer)
        {
            return false;
        }

        protected virtual void OnTargetPositionsChanged(TPosition[] positions)
        {
        }

        protected virtual void OnSizeChanged(TPosition size)
        {
        }
        #endregion

        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }
    }

    /// <summary>
    /// Turns a child's RgbwColor render into HdrIntensity values. For each channel it takes a
    /// weighted grey from R, G and B, averages it with W, clamps the result to 0..1 and keeps the
    /// alpha.
    /// </summary>
    internal sealed class DecolorizeRgbwEffect<TPosition> : IdentityMappedEffect<TPosition>, IRenderEffect<TPosition, HdrIntensity>
    {
        private readonly ValueBufferManager<HdrIntensity> bufferManager;

        #region Construction/Destruction
        public DecolorizeRgbwEffect(RuntimeContent content, ContentObjectType type, Guid id, ValueBufferManager<HdrIntensity> manager, Object tag) :
            base(content, type, id, RgbwIntensityMapping.DecolorizeRgbwEffect.PropertyNameEffect, tag)
        {
            bufferManager = manager;
        }
        #endregion

        #region Class interface
        public unsafe ValueBuffer<HdrIntensity> Render(long position, long length, int startChannel, int channelCount)
        {
            ValueBuffer<HdrIntensity> result = null;

            // The direct cast requires the prepared child to render RgbwColor; with no prepared
            // child the result is null.
            IRenderEffect<TPosition, RgbwColor> source = (IRenderEffect<TPosition, RgbwColor>)this.PreparedEffect;

            if (source != null)
            {
                result = bufferManager.AllocateBuffer(channelCount);

                ValueBuffer<RgbwColor> colors
                    = source.Render(position, length, startChannel, channelCount);

                // When the child render is null, the freshly allocated output is released and null
                // is returned, so callers never see a partial buffer.
                if (colors == null)
                {
                    result.Release();
                    result = null;
                }
                else
                {
                    // Pointer indexing is unchecked, so both buffers must hold at least
                    // channelCount entries.
                    fixed (HdrIntensity* target = result.Data)
                    {
                        fixed (RgbwColor* input = colors.Data)
                        {
                            for (Int32 i = 0; i < channelCount; i++)
                            {
                                RgbwColor color     = input[i];
                                // Example: pure red (R=1, G=0, B=0) with W=0 gives 0.3, then 0.15
                                // after averaging with W. Full white on all four components gives
                                // 1.
                                float     intensity = 0.3f * color.R + 0.59f * color.G + 0.11f * color.B;

                                intensity = 0.5f * intensity + 0.5f * color.W;

                                // Clamping keeps results within 0..1 when inputs fall outside that
                                // range.
                                if (intensity < 0f)
                                {
                                    intensity = 0f;
                                }

                                if (intensity > 1f)
                                {
                                    intensity = 1f;
                                }

                                target[i] = new HdrIntensity(intensity) { A = color.A };
                            }
                        }
                    }

                    // The child's buffer is released once its values have been converted.
                    colors.Release();
                }
            }

            return result;
        }
        #endregion

        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }
    }
}
