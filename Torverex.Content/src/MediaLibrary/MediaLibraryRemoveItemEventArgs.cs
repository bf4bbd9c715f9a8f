using System;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.MediaLibrary
{
	/// <summary>
	/// Specifies the event arguments for raising an IMediaLibrary.Removing event.
	/// </summary>
	public class MediaLibraryRemoveItemEventArgs : EventArgs
	{
		#region Fields

			/// <summary>
			/// Readonly, so every listener to one removal sees the same item.
			/// </summary>
			private readonly IMediaLibraryItemInternal _item;

		#endregion

		#region Constructor

			/// <summary>
			/// Internal, so only this assembly can create these arguments.
			/// </summary>
			internal MediaLibraryRemoveItemEventArgs(IMediaLibraryItemInternal item)
			{
				_item = item;
			}

		#endregion

		#region Properties

			/// <summary>
			/// Gets the IMediaLibraryItem being
			/// removed from the IMediaLibrary.
			/// </summary>
			public IMediaLibraryItemInternal Item
			{
				get
				{
					return _item;
				}
			}

		#endregion
	}
}
