/*
 * Event data holding two read-write flags, CancelRequested and HasError. Both start false, and
 * nothing here sets them, so whoever raises or handles the event decides what they mean.
 */
using System;


namespace Torverex.Content.MediaLibrary
{
	#region class PrepareVideoEncodeEventArgs
	public class PrepareVideoEncodeEventArgs : EventArgs
	{
		#region Fields
		private bool _CancelRequested;
		private bool _HasError;
		#endregion

		#region Constructor
		public PrepareVideoEncodeEventArgs()
		{
		}
		#endregion

		#region Properties
		public bool CancelRequested
		{
			get { return _CancelRequested; }
			set { _CancelRequested = value; }
		}
		public bool HasError
		{
			get { return _HasError; }
			set { _HasError = value; }
		}
		#endregion

	}
	#endregion


}
