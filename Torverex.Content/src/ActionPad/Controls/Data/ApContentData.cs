/*
 * Serializable request data for an ActionPad page: a list of tab pages, paging state, and a
 * background made of a gradient plus an optional media image. The three image layout enums are not
 * data members; private string properties send them by name and parse them back
 * case-insensitively. SetBackground and SetBackgroundImage fill the two background parts
 * separately.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
	/// <summary>
	/// KnownType registers ApTabData with the data contract serializer so the entries of Items can
	/// be written and read.
	/// </summary>
	[DataContract]
	[KnownType(typeof(ApTabData))]
	public class ApContentData : ApBaseRequest
	{
		private Guid _itemId;

		private List<ApTabData> _tabPages;

		private bool _showTab;

		private int _pageNumber;

		private string _pageId;

		private ApGradient _background;

		private ApMedia _backgroundMedia;

		private ApArrangementMode _bgImageStyleMode;

		private ApHorizontalAlignmentMode _bgImageHAlignMode;

		private ApVerticalAlignmentMode _bgImageVAlignMode;

		/// <summary>
		/// Backed by _itemId; the constructor sets Guid.Empty.
		/// </summary>
		[DataMember]
		public Guid ItemUpdated
		{
			get
			{
				return _itemId;
			}
			set
			{
				_itemId = value;
			}
		}

		/// <summary>
		/// The wire name is "tabpages", so renaming the property leaves the serialized form
		/// unchanged.
		/// </summary>
		[DataMember(Name = "tabpages")]
		public List<ApTabData> Items
		{
			get
			{
				return _tabPages;
			}
			set
			{
				_tabPages = value;
			}
		}

		[DataMember]
		public bool ShowTab
		{
			get
			{
				return _showTab;
			}
			set
			{
				_showTab = value;
			}
		}

		[DataMember]
		public int PageNumber
		{
			get
			{
				return _pageNumber;
			}
			set
			{
				_pageNumber = value;
			}
		}

		[DataMember]
		public string PageId
		{
			get
			{
				return _pageId;
			}
			set
			{
				_pageId = value;
			}
		}

		[DataMember]
		public ApGradient Background
		{
			get
			{
				return _background;
			}
			set
			{
				_background = value;
			}
		}

		[DataMember]
		public ApMedia BackgroundMedia
		{
			get
			{
				return _backgroundMedia;
			}
			set
			{
				_backgroundMedia = value;
			}
		}

		/// <summary>
		/// Not serialized directly; it travels as text through BackgroundImageStyle, and the two
		/// alignment modes below do the same.
		/// </summary>
		public ApArrangementMode BackgroundImageStyleMode
		{
			get
			{
				return _bgImageStyleMode;
			}
			set
			{
				_bgImageStyleMode = value;
			}
		}

		public ApHorizontalAlignmentMode BackgroundImageHAlignMode
		{
			get
			{
				return _bgImageHAlignMode;
			}
			set
			{
				_bgImageHAlignMode = value;
			}
		}

		public ApVerticalAlignmentMode BackgroundImageVAlignMode
		{
			get
			{
				return _bgImageVAlignMode;
			}
			set
			{
				_bgImageVAlignMode = value;
			}
		}

		/// <summary>
		/// Enum.Parse throws on null or on a name with no matching member, so a bad value fails
		/// when the data is read.
		/// </summary>
		[DataMember]
		private string BackgroundImageStyle
		{
			get
			{
				return Enum.GetName(typeof(ApArrangementMode), BackgroundImageStyleMode);
			}
			set
			{
				BackgroundImageStyleMode = (ApArrangementMode)Enum.Parse(typeof(ApArrangementMode), value, ignoreCase: true);
			}
		}

		[DataMember]
		private string BackgroundImageHAlign
		{
			get
			{
				return Enum.GetName(typeof(ApHorizontalAlignmentMode), BackgroundImageHAlignMode);
			}
			set
			{
				BackgroundImageHAlignMode = (ApHorizontalAlignmentMode)Enum.Parse(typeof(ApHorizontalAlignmentMode), value, ignoreCase: true);
			}
		}

		[DataMember]
		private string BackgroundImageVAlign
		{
			get
			{
				return Enum.GetName(typeof(ApVerticalAlignmentMode), BackgroundImageVAlignMode);
			}
			set
			{
				BackgroundImageVAlignMode = (ApVerticalAlignmentMode)Enum.Parse(typeof(ApVerticalAlignmentMode), value, ignoreCase: true);
			}
		}

		/// <summary>
		/// Defaults are an empty tab list, a black gradient from ApGradient, page 1, an empty page
		/// id, tabs shown and no updated item. BackgroundMedia stays null until SetBackgroundImage
		/// runs.
		/// </summary>
		public ApContentData()
		{
			Items = new List<ApTabData>();
			Background = new ApGradient();
			PageNumber = 1;
			PageId = "";
			ShowTab = true;
			ItemUpdated = Guid.Empty;
		}

		/// <summary>
		/// A null Background is replaced first; a null gradient is ignored by ApGradient and keeps
		/// the current one.
		/// </summary>
		public void SetBackground(ProPhotoGradient gradient)
		{
			if (Background == null)
			{
				Background = new ApGradient();
			}
			Background.Gradient = gradient;
		}

		/// <summary>
		/// Always replaces BackgroundMedia; a null item still yields an ApMedia, with empty Path
		/// and ID rather than a null reference.
		/// </summary>
		public void SetBackgroundImage(IMediaLibraryImageItemInternal item)
		{
			BackgroundMedia = new ApMedia(item);
		}
	}
}
