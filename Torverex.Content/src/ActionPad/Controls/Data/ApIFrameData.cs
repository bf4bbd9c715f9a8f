/*
 * Rectangle control data that adds one serialized Url string to the inherited position and size.
 */
using System.Runtime.Serialization;

namespace Torverex.Content.ActionPad.Controls.Data
{
	[DataContract]
	public class ApIFrameData : ApRectData
	{
		private string _url;

		[DataMember]
		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}
	}
}
