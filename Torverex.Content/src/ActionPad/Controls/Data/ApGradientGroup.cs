/*
 * Holds three serialized gradients for the active, inactive and hover states, each starting with
 * ApGradient's black default. Each Set helper creates a missing wrapper before assigning, and
 * ApGradient ignores a null gradient, so passing null keeps the current one.
 */
using System.Runtime.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
	[DataContract]
	public class ApGradientGroup
	{
		private ApGradient _active;

		private ApGradient _inactive;

		private ApGradient _feedback;

		[DataMember]
		public ApGradient Active
		{
			get
			{
				return _active;
			}
			set
			{
				_active = value;
			}
		}

		[DataMember]
		public ApGradient Inactive
		{
			get
			{
				return _inactive;
			}
			set
			{
				_inactive = value;
			}
		}

		/// <summary>
		/// Backed by _feedback but serialized under the name Hover.
		/// </summary>
		[DataMember]
		public ApGradient Hover
		{
			get
			{
				return _feedback;
			}
			set
			{
				_feedback = value;
			}
		}

		public ApGradientGroup()
		{
			Active = new ApGradient();
			Inactive = new ApGradient();
			Hover = new ApGradient();
		}

		public void SetActive(ProPhotoGradient gradient)
		{
			if (Active == null)
			{
				Active = new ApGradient();
			}
			Active.Gradient = gradient;
		}

		public void SetInactive(ProPhotoGradient gradient)
		{
			if (Inactive == null)
			{
				Inactive = new ApGradient();
			}
			Inactive.Gradient = gradient;
		}

		public void SetHover(ProPhotoGradient gradient)
		{
			if (Hover == null)
			{
				Hover = new ApGradient();
			}
			Hover.Gradient = gradient;
		}
	}
}
