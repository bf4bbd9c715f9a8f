/*
 * Rectangle control data holding one serialized media reference; SetImage replaces it with an
 * ApMedia built from an image item, with empty fields for a null item.
 */
using System.Runtime.Serialization;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.ActionPad.Controls.Data
{
	[DataContract]
	public class ApImageData : ApRectData
	{
		private ApMedia _media;

		[DataMember]
		public ApMedia Media
		{
			get
			{
				return _media;
			}
			set
			{
				_media = value;
			}
		}

		public void SetImage(IMediaLibraryImageItemInternal item)
		{
			Media = new ApMedia(item);
		}
	}
}
