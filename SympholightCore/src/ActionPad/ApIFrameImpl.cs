/*
 * Keeps an ApIFrameData snapshot in step with an ActionPad iframe control's properties and pushes
 * it as JSON through FireApScriptContentUpdated. OnInitializing fills the identity, layout, URL
 * and visibility fields from the design-time specification and sends the first snapshot. After
 * that, OnPropertyChanged hands each recognised property to a small Update method that overwrites
 * one field and resends the whole snapshot. SetUrl and SetVisible write only to the property
 * system, so Data changes only in OnInitializing or in the Update methods.
 */
using Torverex.Content.ActionPad;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Content.ActionPad.Controls.Data;
using System;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.ActionPad
{
    internal class ApIFrameImpl : ApBaseImpl<ApIFrameData>
    {
        public ApIFrameImpl( RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator ) : base( owner, type, id, null, designTimeObjectIdentificator )
        {
        }
        public void SetUrl(string url)
        {
            // Data.Url is not written here; it changes only in OnInitializing or in UpdateUrl,
            // which OnPropertyChanged calls for ApIFrame.PropertyUrl.
            SetPropertyValue( ApIFrame.PropertyUrl, url );
        }
        public void SetVisible(bool visible)
        {
            SetPropertyValue( ApRect.PropertyVisible, visible );
        }
        protected override void OnInitializing( DesignTimeContentObject specification )
        {
            base.OnInitializing( specification );

            // Data.ID and Data.ParentID come from properties and key every push, separate from the
            // ID member used in SettingsRequest below.
            Data.ID = specification.GetPropertyValue( ApBasic.PropertyId );
            Data.ParentID = specification.GetPropertyValue( ApBasic.PropertyParentId );
            Data.Tag = specification.GetPropertyValue( ApBasic.PropertyTag );
            Data.ZIndex = specification.GetPropertyValue( ApRect.PropertyZIndex );
            Data.LeftTopPosition = specification.GetPropertyValue( ApRect.PropertyPosition );
            Data.WidthHeightSize = specification.GetPropertyValue( ApRect.PropertySize );
            Data.Url = specification.GetPropertyValue( ApIFrame.PropertyUrl );
            Data.IsVisible = specification.GetPropertyValue( ApRect.PropertyVisible );

            // Joins three parts with slashes: the class display name, ID as text, and the
            // last-updated identifier; a display name N, ID abc and identifier P give N/abc/P.
            Data.SettingsRequest = ApIFrame.Type.ContentClass.DisplayName + "/" + ID.ToString() + "/"
                                + ApBasic.PropertyLastUpdated.Identifier;

            // ActionPadID and ActionPadDisplayName are not set during initialization, so this
            // first push carries whatever those fields already held.
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        protected override void OnPropertyChanged( RuntimeProperty property )
        {
            base.OnPropertyChanged( property );

            // Each check compares the descriptor by reference and casts to the value type that
            // descriptor carries; a property of another runtime type makes the cast throw
            // InvalidCastException. A descriptor not listed here leaves Data unchanged.
            if (ReferenceEquals( property.Description, ApBasic.PropertyId ))
            {
                UpdateId( ((RuntimeProperty<string>)property).Value );
            }
            if (ReferenceEquals( property.Description, ApBasic.PropertyParentId ))
            {
                UpdateParentId( ((RuntimeProperty<string>)property).Value );
            }
            if (ReferenceEquals( property.Description, ApBasic.PropertyTag ))
            {
                UpdateTag( ((RuntimeProperty<string>)property).Value );
            }
            if (ReferenceEquals( property.Description, ApRect.PropertyZIndex ))
            {
                UpdateZIndex( ((RuntimeProperty<int>)property).Value );
            }
            // ActionPadID and ActionPadDisplayName are filled only from these change
            // notifications, never in OnInitializing.
            if (ReferenceEquals( property.Description, BaseContentClass.PropertyIdentifier ))
            {
                UpdateActionPadId( ((RuntimeProperty<string>)property).Value );
            }
            if (ReferenceEquals( property.Description, BaseContentClass.PropertyDisplayName ))
            {
                UpdateActionPadDisplayName( ((RuntimeProperty<string>)property).Value );
            }
            if (ReferenceEquals( property.Description, ApRect.PropertyPosition ))
            {
                // Position and size are both Size2D, so the descriptor alone decides whether
                // LeftTopPosition or WidthHeightSize is overwritten.
                UpdatePosition( ((RuntimeProperty<Size2D>)property).Value );
            }
            if (ReferenceEquals( property.Description, ApRect.PropertySize ))
            {
                UpdateSize( ((RuntimeProperty<Size2D>)property).Value );
            }
            if (ReferenceEquals( property.Description, ApIFrame.PropertyUrl ))
            {
                UpdateUrl( ((RuntimeProperty<string>)property).Value );
            }
            if (ReferenceEquals( property.Description, ApRect.PropertyVisible ))
            {
                UpdateVisible( ((RuntimeProperty<bool>)property).Value );
            }
        }
        /// <summary>
        /// Every Update method overwrites one field and then serializes all of Data, so each push
        /// is a full snapshot rather than a delta. Data.ID is read after the assignment, so this
        /// push goes out under the new ID.
        /// </summary>
        private void UpdateId(string id)
        {
            Data.ID = id;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
        /// <summary>
        /// The push is addressed to the new ParentID, since it is read after the assignment.
        /// </summary>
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
        private void UpdateTag(string tag)
        {
            Data.Tag = tag;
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
        private void UpdateUrl(string url)
        {
            Data.Url = url;
            FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
        }
    }
}
