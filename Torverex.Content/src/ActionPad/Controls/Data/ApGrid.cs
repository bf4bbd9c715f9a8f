/*
 * Plain grid settings: visibility, snapping, width and height, with no serialization attributes.
 * The default constructor shows and snaps to a 20 by 20 grid; the other constructor stores all
 * four values as given, without checks.
 */
namespace Torverex.Content.ActionPad.Controls.Data
{
	public class ApGrid
	{
		private bool _show;

		private bool _snap;

		private int _width;

		private int _height;

		public bool Show
		{
			get
			{
				return _show;
			}
			set
			{
				_show = value;
			}
		}

		public bool Snap
		{
			get
			{
				return _snap;
			}
			set
			{
				_snap = value;
			}
		}

		public int Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

		public int Height
		{
			get
			{
				return _height;
			}
			set
			{
				_height = value;
			}
		}

		public ApGrid()
		{
			Show = true;
			Snap = true;
			Width = 20;
			Height = 20;
		}

		public ApGrid(bool show, bool snap, int width, int height)
		{
			Show = show;
			Snap = snap;
			Width = width;
			Height = height;
		}
	}
}
