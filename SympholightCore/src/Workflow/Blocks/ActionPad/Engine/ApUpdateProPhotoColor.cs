/*
 * Carries a ProPhotoColor with four flags, one for each of the R, G, B and A output ports, and
 * gives the pair value equality and a hash code.
 */
using Torverex.Scripting.Compatibility;
using System;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
	internal struct ApUpdateProPhotoColor : IEquatable<ApUpdateProPhotoColor>
	{

		public ProPhotoColor ProPhotoColor;
		public Boolean UpdateOutPortR;
		public Boolean UpdateOutPortG;
		public Boolean UpdateOutPortB;
		public Boolean UpdateOutPortA;

		public static Boolean operator ==(ApUpdateProPhotoColor lhs, ApUpdateProPhotoColor rhs)
		{
			// Each channel is scaled by 255 and truncated to a byte before comparing, so 0.5 and
			// 0.501 both become 127 and count as equal.
			Boolean areEqual = ((Byte)(lhs.ProPhotoColor.A * 255) == (Byte)(rhs.ProPhotoColor.A * 255) &&
								(Byte)(lhs.ProPhotoColor.R * 255) == (Byte)(rhs.ProPhotoColor.R * 255) &&
								(Byte)(lhs.ProPhotoColor.G * 255) == (Byte)(rhs.ProPhotoColor.G * 255) &&
								(Byte)(lhs.ProPhotoColor.B * 255) == (Byte)(rhs.ProPhotoColor.B * 255) &&
								lhs.UpdateOutPortR == rhs.UpdateOutPortR &&
								lhs.UpdateOutPortG == rhs.UpdateOutPortG &&
								lhs.UpdateOutPortB == rhs.UpdateOutPortB &&
								lhs.UpdateOutPortA == rhs.UpdateOutPortA);

			return areEqual;
		}

		public static Boolean operator !=(ApUpdateProPhotoColor lhs, ApUpdateProPhotoColor rhs)
		{
			return !(lhs == rhs);
		}

		public override Boolean Equals(Object obj)
		{
			// A boxed argument is compared through the operator, so it gets the same
			// byte-truncated channel test.
			return ((obj is ApUpdateProPhotoColor) && this == (ApUpdateProPhotoColor)obj);
		}

		public Boolean Equals(ApUpdateProPhotoColor other)
		{
			// The color is compared through its own Equals, not the byte-truncated test that the
			// operator uses.
			return (ProPhotoColor.Equals((Object)other.ProPhotoColor)
					&& UpdateOutPortR == other.UpdateOutPortR
					&& UpdateOutPortG == other.UpdateOutPortG
					&& UpdateOutPortB == other.UpdateOutPortB
					&& UpdateOutPortA == other.UpdateOutPortA);
		}

		public override Int32 GetHashCode()
		{
			// Unchecked lets the multiply-by-397 steps wrap on overflow instead of throwing.
			unchecked
			{
				Int32 hashCode = ProPhotoColor.GetHashCode();
				hashCode = (hashCode * 397) ^ UpdateOutPortR.GetHashCode();
				hashCode = (hashCode * 397) ^ UpdateOutPortG.GetHashCode();
				hashCode = (hashCode * 397) ^ UpdateOutPortB.GetHashCode();
				hashCode = (hashCode * 397) ^ UpdateOutPortA.GetHashCode();
				return hashCode;
			}
		}

	}
}
