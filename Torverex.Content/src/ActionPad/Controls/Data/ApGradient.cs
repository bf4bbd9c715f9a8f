/*
 * Wraps a ProPhotoGradient and serializes it as a string under the name "Gradient", converting
 * both ways through ApHelper. A null gradient or a null or empty string is ignored, so the last
 * value, starting as one black stop, stays.
 */
using System.Runtime.Serialization;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
	[DataContract]
	public class ApGradient
	{
		private ProPhotoGradient _gradient;

		public ProPhotoGradient Gradient
		{
			get
			{
				return _gradient;
			}
			set
			{
				if (value != null)
				{
					_gradient = value;
				}
			}
		}

		[DataMember(Name = "Gradient")]
		private string GradientString
		{
			get
			{
				return ApHelper.ConvertProPhotoGradientToGradientString(Gradient);
			}
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					Gradient = ApHelper.ConvertGradientStringToProPhotoGradient(value);
				}
			}
		}

		public ApGradient()
		{
			Gradient = new ProPhotoGradient(new ProPhotoColor[] { ProPhotoColors.Black });
		}
	}
}
