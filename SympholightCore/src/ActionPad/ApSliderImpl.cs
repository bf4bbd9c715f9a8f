/*
 * Keeps a serializable description of an action-pad slider in step with its runtime properties,
 * and republishes the whole description after each change. OnInitializing copies the design-time
 * properties into Data and builds the action key and settings request strings. OnPropertyChanged
 * then sends each known property to a matching Update method, which writes one Data field and
 * fires the content-updated notification with Data freshly serialized. The fader value is split by
 * _isExternallyUpdating: a write made through UpdateFaderPropertyValue lands in ExternalValue, and
 * any other write lands in DefaultValue.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;
using System;

namespace SympholightCore.ActionPad
{
	internal class ApSliderImpl : ApBaseImpl<ApSliderData>
	{
		/// <summary>
		/// Set to true only for the length of the property write in UpdateFaderPropertyValue.
		/// OnPropertyChanged reads it to decide whether a fader change is external or a design-time
		/// edit.
		/// </summary>
		private bool _isExternallyUpdating;

		public ApSliderImpl(RuntimeContent owner, ContentObjectType type, Guid id,
			object designTimeObjectIdentificator) : base(owner, type, id, null, designTimeObjectIdentificator)
		{
		}

		public void UpdateFaderPropertyValue(double fader)
		{
			// The flag brackets the write, so a fader change handled during this call is routed to
			// UpdateExternalFadeValue instead of UpdateDefaultFadeValue.
			_isExternallyUpdating = true;
			SetPropertyValueInternal(ApSlider.PropertyFaderValue, fader);
			_isExternallyUpdating = false;
		}

		public void SetVisible(bool visible)
		{
			SetPropertyValue(ApRect.PropertyVisible, visible);
		}

		/// <summary>
		/// Wraps the current background and thumb images in new ApMedia objects. Each of the two
		/// calls fires its own notification, so one rebuild publishes Data twice.
		/// </summary>
		public override void Rebuilt()
		{			
			UpdateBackgroundImage(GetPropertyValue(ApSlider.PropertyBackground));
			UpdateThumbImage(GetPropertyValue(ApSlider.PropertyThumbImage));
		}

		/// <summary>
		/// Fills every Data field from the design-time specification, then publishes Data once.
		/// ActionKey and SettingsRequest are built from the slider class display name, this
		/// object's ID and a property identifier, joined by slashes. For display name D, id G and
		/// fader identifier F, the action key reads "D/G/F". The settings request uses the settings
		/// property identifier in place of F. The specification's fader value seeds DefaultValue,
		/// and LastValueFromExternal starts false, so the first published value counts as a
		/// design-time value.
		/// </summary>
		protected override void OnInitializing(DesignTimeContentObject specification)
		{
			base.OnInitializing(specification);			

			Data.ID = specification.GetPropertyValue(ApBasic.PropertyId);
			Data.ParentID = specification.GetPropertyValue(ApBasic.PropertyParentId);
			Data.Tag = specification.Type.Identifier;
			Data.ZIndex = specification.GetPropertyValue(ApRect.PropertyZIndex);
			Data.StepValue = specification.GetPropertyValue(ApSlider.PropertyStepValue);
			Data.OrientationMode = specification.GetPropertyValue(ApSlider.PropertyOrientation);
			Data.SetBackgroundImage(specification.GetPropertyValue(ApSlider.PropertyBackground));
			Data.MaxValue = specification.GetPropertyValue(ApSlider.PropertyMaxValue);
			Data.MinValue = specification.GetPropertyValue(ApSlider.PropertyMinValue);
			Data.IsTrackBarVisible = specification.GetPropertyValue(ApSlider.PropertyTrackbarVisible);
			Data.SetTrackbarBackground(specification.GetPropertyValue(ApSlider.PropertyTrackbarBackground));
			Data.SetTrackbarHighlight(specification.GetPropertyValue(ApSlider.PropertyTrackbarHighlight));
			Data.SetThumbImage(specification.GetPropertyValue(ApSlider.PropertyThumbImage));
			Data.DefaultValue = specification.GetPropertyValue(ApSlider.PropertyFaderValue);
			Data.LastValueFromExternal = false;
			Data.IsVisible = specification.GetPropertyValue(ApRect.PropertyVisible);
			Data.ShapeMode = specification.GetPropertyValue(ApSlider.PropertyShape);
			Data.SetThumbColor(specification.GetPropertyValue(ApSlider.PropertyThumbColor));
			Data.TrackWidth = specification.GetPropertyValue(ApSlider.PropertyTrackWidth);

			// ID here is the runtime object's own ID, not Data.ID, which was read from the id
			// property above.
			Data.ActionKey = ApSlider.Type.ContentClass.DisplayName + "/" + ID + "/" +
							 ApSlider.PropertyFaderValue.Identifier;
			Data.SettingsRequest = ApSlider.Type.ContentClass.DisplayName + "/" + ID + "/" +
								   ApBasic.PropertySettings.Identifier;

			// Publishes the whole serialized Data, keyed by the element id and its parent id, so a
			// receiver always gets a complete snapshot rather than a single changed field.
			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		/// <summary>
		/// Runs the base handling first, then compares the property's description with each known
		/// description in turn. The first match casts the property to its typed form, updates Data
		/// and returns. A property matching none of them gets only the base handling.
		/// </summary>
		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);

			if (property.Description == ApBasic.PropertyId)
			{
				UpdateId(((RuntimeProperty<string>)property).Value);
				return;
			}

			if (property.Description == ApBasic.PropertyParentId)
			{
				UpdateParentId(((RuntimeProperty<string>)property).Value);
				return;
			}

			if(property.Description == ApBasic.PropertyTag)
			{
				UpdateTag(((RuntimeProperty<string>)property).Value);
				return;
			}

			if (property.Description == ApRect.PropertyZIndex)
			{
				UpdateZIndex(((RuntimeProperty<int>)property).Value);
				return;
			}

			if (property.Description == BaseContentClass.PropertyIdentifier)
			{
				UpdateActionPadId(((RuntimeProperty<string>)property).Value);
				return;
			}

			if (property.Description == BaseContentClass.PropertyDisplayName)
			{
				UpdateActionPadDisplayName(((RuntimeProperty<string>)property).Value);
				return;
			}

			if (property.Description == ApRect.PropertyPosition)
			{
				UpdatePosition(((RuntimeProperty<Size2D>)property).Value);
				return;
			}

			if (property.Description == ApRect.PropertySize)
			{
				UpdateSize(((RuntimeProperty<Size2D>)property).Value);
				return;
			}

			if (property.Description == ApSlider.PropertyMaxValue)
			{
				UpdateMaxValue(((RuntimeProperty<double>)property).Value);
				return;
			}

			if (property.Description == ApSlider.PropertyMinValue)
			{
				UpdateMinValue(((RuntimeProperty<double>)property).Value);
				return;
			}

			if(property.Description == ApSlider.PropertyStepValue)
			{
				UpdateStepValue(((RuntimeProperty<double>)property).Value);
				return;
			}

			if(property.Description == ApSlider.PropertyOrientation)
			{
				UpdateOrientation(((RuntimeProperty<ApSliderOrientationMode>)property).Value);
				return;
			}

			if (property.Description == ApSlider.PropertyBackground)
			{
				UpdateBackgroundImage(((RuntimeProperty<IMediaLibraryImageItemInternal>)property).Value);
				return;
			}

			if (property.Description == ApSlider.PropertyTrackbarBackground)
			{
				UpdateTrackbarBackground(((RuntimeProperty<ProPhotoGradient>)property).Value);
				return;
			}

			if (property.Description == ApSlider.PropertyTrackbarHighlight)
			{
				UpdateTrackbarHighlight(((RuntimeProperty<ProPhotoGradient>)property).Value);
				return;
			}

			if (property.Description == ApSlider.PropertyThumbImage)
			{
				UpdateThumbImage(((RuntimeProperty<IMediaLibraryImageItemInternal>)property).Value);
				return;
			}

			if(property.Description == ApSlider.PropertyTrackbarVisible)
			{
				UpdateIsTrackBarVisible(((RuntimeProperty<bool>)property).Value);
				return;
			}

			// The same fader property feeds two Data fields; _isExternallyUpdating decides which
			// one is written.
			if (property.Description == ApSlider.PropertyFaderValue)
			{
				if(_isExternallyUpdating)
				{
					UpdateExternalFadeValue(((RuntimeProperty<double>)property).Value);
				}
				else
				{
					UpdateDefaultFadeValue(((RuntimeProperty<double>)property).Value);
				}
				return;
			}

			if (property.Description == ApRect.PropertyVisible)
			{
				UpdateVisible(((RuntimeProperty<bool>)property).Value);
				return;
			}

			if (property.Description == ApSlider.PropertyShape)
			{
				UpdateShape(((RuntimeProperty<ApSliderShapeMode>)property).Value);
				return;
			}

			if (property.Description == ApSlider.PropertyThumbColor)
			{
				// The thumb color property is handled by UpdateBorderColor, which writes the thumb
				// color into Data.
				UpdateBorderColor(((RuntimeProperty<ProPhotoColor>)property).Value);
				return;
			}

			if (property.Description == ApSlider.PropertyTrackWidth)
			{					
				UpdateTrackWidth(((RuntimeProperty<int>)property).Value);
				return;
			}
		}

		/// <summary>
		/// Every Update method follows the same pattern: write one Data field, then serialize all
		/// of Data and fire the notification. Here the notification already carries the new id,
		/// because Data.ID is changed before the call.
		/// </summary>
		private void UpdateId(string id)
		{
			Data.ID = id;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		/// <summary>
		/// A parent change is published under the new ParentID, because the field is written before
		/// the notification.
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
			return;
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
		/// A new ApMedia replaces the previous background wrapper on each call, including the calls
		/// made from Rebuilt.
		/// </summary>
		private void UpdateBackgroundImage(IMediaLibraryImageItemInternal item)
		{
			Data.BackgroundMedia = new ApMedia(item);

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateThumbImage(IMediaLibraryImageItemInternal item)
		{
			Data.ThumbMedia = new ApMedia(item);

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateTrackbarBackground(ProPhotoGradient crGradient)
		{
			Data.SetTrackbarBackground(crGradient);

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateTrackbarHighlight(ProPhotoGradient crGradient)
		{
			Data.SetTrackbarHighlight(crGradient);

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateIsTrackBarVisible(bool visible)
		{
			Data.IsTrackBarVisible = visible;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateStepValue(double value)
		{
			Data.StepValue = value;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateMinValue(double value)
		{
			Data.MinValue = value;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateMaxValue(double value)
		{
			Data.MaxValue = value;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateOrientation(ApSliderOrientationMode mode)
		{
			Data.OrientationMode = mode;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateShape(ApSliderShapeMode mode)
		{
			Data.ShapeMode = mode;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateBorderColor(ProPhotoColor crColor)
		{
			Data.SetThumbColor(crColor);

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		private void UpdateTrackWidth(int width)
		{
			Data.TrackWidth = width;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

		/// <summary>
		/// A design-time edit clears LastValueFromExternal, so the published data marks
		/// DefaultValue as the latest value. ExternalValue keeps whatever value was last written to
		/// it.
		/// </summary>
		private void UpdateDefaultFadeValue(double fader)
		{
			Data.DefaultValue = fader;
			Data.LastValueFromExternal = false;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}
		
		/// <summary>
		/// ExternalValue and the flag change together, while DefaultValue stays as it was. For
		/// example, after an external write of 0.7 over a default of 0.2, the published data holds
		/// both values, with LastValueFromExternal set to true.
		/// </summary>
		private void UpdateExternalFadeValue(double fader)
		{
			Data.ExternalValue = fader;
			Data.LastValueFromExternal = true;

			FireApScriptContentUpdated(Data.ID, JsonHelper.Serialize(Data), Data.ParentID);
		}

	}
}
