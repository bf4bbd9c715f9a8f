/*
 * Supplies a factory for ActionPad image controls and the runtime object it creates, which keeps
 * an ApImageData snapshot in step with its properties. CreateInstance builds an ApImageImpl with
 * the factory's ManufacturedType. The object fills the snapshot on initialization, patches one
 * field for each recognised property change, and on Rebuilt reads the image path again. After each
 * of these steps the whole snapshot is serialized to JSON and pushed through
 * FireApScriptContentUpdated.
 */
using System;
using Torverex.Content.ActionPad;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// The base constructor receives ApImage.Type, and CreateInstance passes ManufacturedType on to
    /// each object it builds.
    /// </summary>
    internal class ApImageFactory : ContentObjectFactory
    {
        /// <summary>
        /// The static initializer creates this shared instance; the field is public and not
        /// readonly, and the constructor is public, so other factories can still be made.
        /// </summary>
        public static ApImageFactory Instance = new ApImageFactory( );

        public ApImageFactory() : base( ApImage.Type )
        {
        }
        public override RuntimeContentObject CreateInstance( RuntimeContent owner, Guid id, object designTimeObjectIdentificator )
        {
            return new ApImageImpl( owner, ManufacturedType, id, designTimeObjectIdentificator );
        }
    }
    internal class ApImageImpl : ApBaseImpl<ApImageData>
    {
        public ApImageImpl( RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator ) : base( owner, type, id, null, designTimeObjectIdentificator )
        {
        }

        /// <summary>
        /// Reads the image path property again and rebuilds Data.Media from it before pushing. The
        /// media is refreshed even when the property value itself is unchanged.
        /// </summary>
        public override void Rebuilt()
        {
            UpdateImage(GetPropertyValue(ApImage.PropertyPath));
        }

        public void SetImage( IMediaLibraryImageItemInternal item )
        {
            // The media library item is stored as the property value; Data.Media is derived from
            // it only at initialization, in Rebuilt or in UpdateImage.
            SetPropertyValue( ApImage.PropertyPath, item );
        }
        public void SetVisible( bool visible )
        {
            SetPropertyValue( ApRect.PropertyVisible, visible );
        }
        /// <summary>
        /// Position and size are copied here, so they are sent with the initial data.
        /// </summary>
        protected override void OnInitializing( DesignTimeContentObject specification )
        {
            base.OnInitializing( specification );

            Data.ID = specification.GetPropertyValue( ApBasic.PropertyId );
            Data.ParentID = specification.GetPropertyValue( ApBasic.PropertyParentId );
            // The first Tag is the specification's type identifier rather than the tag property; a
            // later ApBasic.PropertyTag change replaces it through UpdateTag.
            Data.Tag = specification.Type.Identifier;
            Data.ZIndex = specification.GetPropertyValue( ApRect.PropertyZIndex );
            Data.LeftTopPosition = specification.GetPropertyValue( ApRect.PropertyPosition );
            Data.WidthHeightSize = specification.GetPropertyValue( ApRect.PropertySize );
            // At initialization the item goes to Data.SetImage, while Rebuilt and later changes
            // assign a new ApMedia. The two paths are separate, so a change to one does not reach
            // the other.
            Data.SetImage( specification.GetPropertyValue( ApImage.PropertyPath ) );
            Data.IsVisible = specification.GetPropertyValue( ApRect.PropertyVisible );

            // Same slash-joined three-part path as for the iframe control: the image class display
            // name, the ID as text, and the last-updated identifier.
            Data.SettingsRequest = ApImage.Type.ContentClass.DisplayName + "/" + ID.ToString() + "/"
                                + ApBasic.PropertyLastUpdated.Identifier;

            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }

        protected override void OnPropertyChanged( RuntimeProperty property )
        {
            base.OnPropertyChanged( property );

            // Independent reference checks, one for each descriptor. Each cast must match the
            // value type the descriptor carries, IMediaLibraryImageItemInternal for the path, or
            // it throws InvalidCastException. Unlisted descriptors leave Data unchanged.
            if (ReferenceEquals( property.Description, ApBasic.PropertyId ))
            {
                UpdateId(((RuntimeProperty<string>)property).Value);
            }
            if (ReferenceEquals( property.Description, ApBasic.PropertyTag ))
            {
                UpdateTag( ((RuntimeProperty<string>)property).Value );
            }
            if (ReferenceEquals( property.Description, ApBasic.PropertyParentId ))
            {
                UpdateParentId( ((RuntimeProperty<string>)property).Value );
            }
            // These two notifications are the only places ActionPadID and ActionPadDisplayName are
            // filled.
            if (ReferenceEquals( property.Description, BaseContentClass.PropertyIdentifier ))
            {
                UpdateActionPadId( ((RuntimeProperty<string>)property).Value );
            }
            if (ReferenceEquals( property.Description, BaseContentClass.PropertyDisplayName ))
            {
                UpdateActionPadDisplayName( ((RuntimeProperty<string>)property).Value );
            }
            if (ReferenceEquals( property.Description, ApRect.PropertyZIndex ))
            {
                UpdateZIndex(((RuntimeProperty<int>)property).Value);
            }
            if (ReferenceEquals( property.Description, ApRect.PropertyPosition ))
            {
                UpdatePosition(((RuntimeProperty<Size2D>)property).Value);
            }
            if (ReferenceEquals( property.Description, ApRect.PropertySize ))
            {
                UpdateSize(((RuntimeProperty<Size2D>)property).Value);
            }
            if (ReferenceEquals( property.Description, ApImage.PropertyPath ))
            {
                UpdateImage(((RuntimeProperty<IMediaLibraryImageItemInternal>)property).Value);
            }
            if (ReferenceEquals( property.Description, ApRect.PropertyVisible ))
            {
                UpdateVisible(((RuntimeProperty<bool>)property).Value);
            }
        }
        /// <summary>
        /// Each Update method overwrites one field and resends all of Data. The push is keyed by
        /// Data.ID and Data.ParentID as read after the assignment, so an ID or parent change is
        /// sent under its new value.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateParentId(string id)
        {
            Data.ParentID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateZIndex(int index)
        {
            Data.ZIndex = index;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateVisible(bool visible)
        {
            Data.IsVisible = visible;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateActionPadId(string id)
        {
            Data.ActionPadID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateActionPadDisplayName(string name)
        {
            Data.ActionPadDisplayName = name;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdatePosition(Size2D pos)
        {
            Data.LeftTopPosition = pos;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        private void UpdateSize(Size2D si)
        {
            Data.WidthHeightSize = si;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// Each call wraps the item in a fresh ApMedia that replaces the previous Media object
        /// rather than modifying it.
        /// </summary>
        private void UpdateImage(IMediaLibraryImageItemInternal item)
        {
            Data.Media = new ApMedia(item);
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
    }
}
