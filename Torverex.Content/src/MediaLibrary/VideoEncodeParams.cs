/*
 * Holds width, height and bit rate as plain read-write integers behind IEncodingParameters. The
 * parameterless constructor presets 1280 by 720 with a bit rate of 4000. No value is
 * range-checked, so zero or negative numbers are stored as given.
 */
using Torverex.Contracts.Content;

namespace Torverex.Content.MediaLibrary
{
	public class VideoEncodeParams : IEncodingParameters
	{
		#region Fields
		private int _Width;
		private int _Height;
		private int _BitRate;
		#endregion

		#region Constructors
		public VideoEncodeParams()
		{
			Width = 1280;
			Height = 720;
			BitRate = 4000;
		}
		public VideoEncodeParams(int width, int height, int bitRate)
		{
			Width = width;
			Height = height;
			BitRate = bitRate;
		}
		#endregion

		#region Properties
		public int Width
		{
			get { return _Width; }
			set { _Width = value; }
		}
		public int Height
		{
			get { return _Height; }
			set { _Height = value; }
		}
		public int BitRate
		{
			get { return _BitRate; }
			set { _BitRate = value; }
		}
		#endregion
	}
}
