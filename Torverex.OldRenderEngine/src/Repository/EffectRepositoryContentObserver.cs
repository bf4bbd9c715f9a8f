/*
 * Mirrors design-time content into the EffectRepository. After Activate, it listens to the
 * content's ElementsChanged and PropertyChanged events. When an object-reference property points
 * at an object whose content class is mapped, it creates a repository effect named after that
 * object's Guid. It fills the effect from the object and then from each owner recorded in
 * _hierarchy, so the timing, target, arrangement and opacity of owning objects also reach the
 * effect. Later property changes on any recorded object update its effect, and removals delete the
 * effect. Commits pass through a shared delayed action, so a burst of changes commits once.
 */
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Content;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Internal.Content;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Torverex.OldRenderEngine.Repository
{
    public class EffectRepositoryContentObserver
    {
        private readonly DesignTimeContent _source;
        private readonly EffectRepository _destination;
        private bool _activated;

        /// <summary>
        /// Tracks the hierarchy of the content, key is the referenced object ID, value the ID of the owning object.
        /// </summary>
        private Dictionary<Guid, Guid>  _hierarchy                  = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Tracks the saved effects, key is the Object ID, value the Effect Identifier
        /// </summary>
        private Dictionary<Guid, string> _savedEffects              = new Dictionary<Guid, string>();
        /// <summary>
        /// Maps design-time content classes to repository type strings for Create. The lookup is by
        /// exact dictionary key, not IsKindOf, so a class derived from a mapped class is not
        /// matched.
        /// </summary>
        private Dictionary<ContentClass, string> _effectClassMap    = new Dictionary<ContentClass, string>();

        public EffectRepositoryContentObserver(DesignTimeContent content)
        {
            if( content == null )
                throw new ArgumentNullException( "content" );
            _source         = content;
            // The repository is taken from the IoC container, not from the constructor's
            // arguments.
            _destination    = IoC.Get<EffectRepository>();

            // The two entries pair the video and color-gradient content classes with the type
            // strings that BlendedEffectFactory recognises.
            _effectClassMap.Add(MediaVideoEffect.Class,                 VideoEffect.Type);
            _effectClassMap.Add(Torverex.Content.Model.ColorEffects.Effects.ColorGradientEffect.Class, Repository.ColorGradientEffect.Type);
        }
        /// <summary>
        /// Delayed action class that delays the repository commit calls for smoother updates
        /// </summary>
        private static readonly DelayedActionCall _sequenceChangeDelayedAction = new DelayedActionCall();

        /// <summary>
        /// Ativates the change observer.
        /// </summary>
        public void Activate()
        {       
            // The flag makes repeated Activate calls harmless; subscribing twice would run each
            // handler twice per event.
            if( !_activated )
            {
                _activated = true;		        
                _source.ElementsChanged += OnElementsChanged;
                _source.PropertyChanged += OnPropertyChanged;
            }
        }

        /// <summary>
        /// Deativates the change observer.
        /// </summary>
        public void Deactivate()
        {
            if( _activated )
            {
                // Detaches only if Activate attached, so the handlers are never removed more than
                // once.
                _activated = false;
                _source.ElementsChanged     -= OnElementsChanged;
                _source.PropertyChanged     -= OnPropertyChanged;
            }
        }

        private void OnPropertyChanged( object sender, DesignTimePropertyEventArgs e )
        {
            // Only object-reference properties build the hierarchy, recording the referenced
            // object as a child of the property's owner. For example, if item S references effect
            // E and S is referenced by T, then _hierarchy[E] = S and _hierarchy[S] = T.
            if( e.Property.Description.Type is ObjectRefPropertyType ) 
            {
                var value = e.Property.Value as DesignTimeContentObject;
                if( value != null )
                {
                    _hierarchy[value.ID] = e.Property.OwnerObject.ID;

                    BlendedEffect existingEffect;
                    // If the referenced object already has an effect, its owner chain may have
                    // changed, so the chain's values are applied again.
                    if( _savedEffects.ContainsKey( value.ID ) && _destination.TryGet( _savedEffects[value.ID], out existingEffect ) )
                        Update( value, existingEffect );

                    // The identifier comes from the object's Guid, so the same object always maps
                    // to the same identifier. The createdNew result is not consulted.
                    if( _effectClassMap.ContainsKey( value.Type.ContentClass ) )
                    {
                        string identifier = RepositoryIdHelper.GetIdentifierStringFromGuid( value.ID );
                        bool createdNew;
                        var newEffect = _destination.Create( _effectClassMap[value.Type.ContentClass], identifier, out createdNew );
                        // The object's own values are written first, and Update then applies each
                        // owner's values on top.
                        newEffect.UpdatePropertyValues( value );

                        _savedEffects[value.ID] = newEffect.ObjectIdentifier;
                        Update( value, newEffect );
                    }

                    // Schedules a commit of all staged values after a delay of 400 instead of
                    // committing on every change.
                    _sequenceChangeDelayedAction.Execute( 400, Update );
                }
            }
            else
            {
                //Some property of a saved effect object has changed
                string identifier = null;
                // _savedEffects also holds owner IDs, which Update records. A change to an owner's
                // property, such as a sequence item's length, therefore updates the effect beneath
                // it. An owner maps to a single effect, the last one written for it.
                if( _savedEffects.TryGetValue(e.Property.OwnerObject.ID, out identifier))
                {

                    BlendedEffect effect;
                    if( _destination.TryGet( identifier, out effect ) )
                        effect.UpdatePropertyValues( e.Property.OwnerObject );

                    _sequenceChangeDelayedAction.Execute( 400, Update );
                }
            }
        }

        /// <summary>
        /// Tiggers a stage value change call for all changed objects.
        /// </summary>
        private void Update()
        {
           // Commits every staged property value in the repository in one call; this is the action
           // the delayed call runs.
           _destination.CommitPendingChanges();
        }

        /// <summary>
        /// Traverses the hierarchy of the provided source object towards the top and updates the effect
        /// from all objects in the current hierarchy.
        /// </summary>
        /// <param name="source">The source object to start from.</param>
        /// <param name="effect">The effect to update.</param>
        private void Update( DesignTimeContentObject source, BlendedEffect effect )
        {
            // Walks upward until it reaches an ID with no recorded owner. With the chain E→S→T, it
            // applies S and then T to the effect.
            Guid parentID       = source.ID;
            while (_hierarchy.TryGetValue(parentID, out var rawID))
            {
                var parent = _source.Find(rawID);
                effect.UpdatePropertyValues( parent );
                // Records the owner against this effect so that later property changes on the
                // owner reach it through OnPropertyChanged.
                _savedEffects[rawID] = effect.ObjectIdentifier;

                parentID = rawID;
            }
        }

        private void OnElementsChanged(object sender, NotifyCollectionChangedEventArgs e )
        {
            // Only Add and Remove are handled; Replace, Move and Reset events are ignored.
            switch( e.Action )
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (DesignTimeContentObject item in e.NewItems)
                        OnAdd(item);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (DesignTimeContentObject item in e.OldItems)
                        OnRemove(item);
                    break;

            }
        }

        /// <summary>
        /// Adding does nothing; effects are created only through object-reference changes in
        /// OnPropertyChanged.
        /// </summary>
        private void OnAdd( DesignTimeContentObject source )
        {
        }

        private void OnRemove( DesignTimeContentObject source )
        {
            // The repository effect is deleted only for mapped effect classes that have a saved
            // effect.
            if( _effectClassMap.ContainsKey( source.Type.ContentClass ) )
            {
                string identifier;
                if( _savedEffects.TryGetValue( source.ID, out identifier ) )
                {
                    // After the effect is deleted, each owner's mapping is cleared so that owner
                    // property changes stop looking for it. The owners' _hierarchy entries are
                    // kept.
                    _destination.Delete( identifier );
                    var parentID = source.ID;

                    while (_hierarchy.TryGetValue(parentID, out var rawID))
                    {
                        _savedEffects.Remove( rawID );

                        parentID = rawID;
                    }
                }
            }
            // For every removed object, whatever its class, this forgets its own mapping and its
            // link to its owner. Links of children that point at it stay.
            _savedEffects.Remove( source.ID );
            _hierarchy.Remove( source.ID );

            _sequenceChangeDelayedAction.Execute( 400, Update );
        }
    }
}
