/*
 * Serializable reference to a media library image: the transcoded file path and an ID made from
 * the item's Id with the prefix "MLI_".
 */
using System.Runtime.Serialization;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.ActionPad.Controls.Data
{
	[DataContract]
	public class ApMedia
	{
		private string _path;

		private string _id;

		[DataMember]
		public string Path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
			}
		}

		[DataMember]
		public string ID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// A null item gives empty strings, not nulls. Example: an item whose Id prints as 42 gets
		/// ID "MLI_42".
		/// </summary>
		public ApMedia(IMediaLibraryImageItemInternal item)
		{
			if (item == null)
			{
				Path = "";
				ID = "";
				return;
			}
			Path = item.TranscodedFilePath;
			ID = "MLI_" + item.Id;
		}
	}
}
