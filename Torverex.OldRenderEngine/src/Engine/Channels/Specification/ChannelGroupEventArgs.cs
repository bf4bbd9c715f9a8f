using System;

namespace Torverex.OldRenderEngine.Engine.Channels.Specification
{
	/// <summary>
	/// Names the channel group spec that was created, deleted or whose channels changed.
	/// </summary>
	public sealed class ChannelGroupEventArgs : EventArgs
	{
		private readonly ChannelGroupSpec m_group;

		public ChannelGroupEventArgs(ChannelGroupSpec group)
		{
			m_group = group;
		}

		public ChannelGroupSpec Group
		{
			get { return m_group; }
		}
	}
}
