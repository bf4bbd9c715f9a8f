using System;
using System.Collections.Generic;

namespace Torverex.RenderEngine.Core
{
	/// <summary>
	/// The state of one frame on its way through the render engine: its output time and the details of each module.
	/// </summary>
	public sealed class FrameState
	{
		/// <summary>
		/// The details, one a detail type.
		/// </summary>
		private readonly Dictionary<Type, FrameDetail> details = new Dictionary<Type, FrameDetail>();

		/// <summary>
		/// Gets or sets the time, relative to the engine start in microseconds, at which the frame is output.
		/// </summary>
		public long OutputTime { get; set; }

		/// <summary>
		/// Registers the detail of a module; each detail type is registered once a frame.
		/// </summary>
		/// <param name="detail">The detail to register.</param>
		public void SetDetail(FrameDetail detail)
		{
			if (detail == null)
			{
				throw new ArgumentNullException(nameof(detail));
			}
			if (this.details.ContainsKey(detail.GetType()))
			{
				throw new InvalidOperationException();
			}
			this.details.Add(detail.GetType(), detail);
		}

		/// <summary>
		/// Gets the registered detail of the given type.
		/// </summary>
		/// <typeparam name="T">The detail type.</typeparam>
		/// <returns>The detail of this frame.</returns>
		public T GetDetail<T>() where T : FrameDetail
		{
			FrameDetail detail;
			if (!this.details.TryGetValue(typeof(T), out detail))
			{
				throw new InvalidOperationException();
			}
			return (T)detail;
		}

		/// <summary>
		/// Updates every detail of the frame.
		/// </summary>
		public void UpdateDetails()
		{
			foreach (FrameDetail detail in this.details.Values)
			{
				detail.Update();
			}
		}
	}
}
