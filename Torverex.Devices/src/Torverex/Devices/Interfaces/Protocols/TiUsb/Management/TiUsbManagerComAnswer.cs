/*
 * Base classes for manager answers that number each instance from a counter kept per base class,
 * offer an empty dispose hook and print "TypeName#N" for debugging, plus two answers that turn a
 * device or interface count into translated text.
 */
using System;
using System.Diagnostics;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
	public abstract class TiUsbManagerComAnswer : IDisposable
	{
		#region Public Fields

		public readonly long InstanceNo;

		#endregion

		#region Private Static Fields

		/// <summary>
		/// Shared by every subclass of this base but separate from the internal base's counter.
		/// </summary>
		private static long mInstanceNo;

		#endregion

		#region Processing

		internal abstract void Execute();

		#endregion

		#region C'tor

		protected TiUsbManagerComAnswer()
		{
			// Increments the counter and copies the new value, so the first instance gets 1.
			this.InstanceNo = TiUsbManagerComAnswer.mInstanceNo = TiUsbManagerComAnswer.mInstanceNo + 1;
		}

		#endregion

		#region Dispose Implementation

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Empty hook for subclasses; Dispose calls it with true, then suppresses finalization.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		#endregion

		#region Debug

		internal virtual string GetInfo()
		{
			// For example, the third instance of a subclass named X gives "X#3".
			return this.GetType().Name + @"#" + this.InstanceNo.ToString();
		}

		#endregion
	}

	internal abstract class TiUsbManagerInternalComAnswer : IDisposable
	{
		#region Public Fields

		public readonly long InstanceNo;

		#endregion

		#region Private Static Fields

		private static long mInstanceNo;

		#endregion

		#region Processing

		internal abstract void Process(TiUsbManager manager);

		#endregion

		#region C'tor

		protected TiUsbManagerInternalComAnswer()
		{
			// Numbering here runs independently of the public base's counter.
			this.InstanceNo = TiUsbManagerInternalComAnswer.mInstanceNo = TiUsbManagerInternalComAnswer.mInstanceNo + 1;
		}

		#endregion

		#region Dispose Implementation

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		#endregion

		#region Debug

		internal virtual string DebugInstance()
		{
			return this.GetType().Name + @"#" + this.InstanceNo.ToString();
		}

		#endregion
	}

	internal sealed class TiUsbManagerComAnswerOpenDH : TiUsbManagerComAnswerOpen
	{
		#region Private Fields

		private int mDeviceCount;

		#endregion

		#region Constructor

		public TiUsbManagerComAnswerOpenDH()
		{
		}

		#endregion

		#region Properties

		public int DeviceCount
		{
			get { return this.mDeviceCount; }
			set { this.mDeviceCount = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// 0 gives "No", 1 gives "One", any other value such as 3 gives "3 different"; label and
		/// count word are translated separately and joined with ": ".
		/// </summary>
		public string ToDisplayText()
		{
			string deviceCountText;

			switch (this.DeviceCount)
			{
				case 0:
					deviceCountText = "No";

					break;

				case 1:
					deviceCountText = "One";

					break;

				default:
					deviceCountText = this.DeviceCount.ToString() + " different";

					break;
			}

			return Translator.Translate("Found DALI hardware devices") + ": " + Translator.Translate(deviceCountText);
		}

		#endregion
	}

	internal sealed class TiUsbManagerComAnswerOpenInstance : TiUsbManagerComAnswerOpen
	{
		#region Private Fields

		private int mInstanceCount;

		#endregion

		#region Constructor

		public TiUsbManagerComAnswerOpenInstance()
		{
		}

		#endregion

		#region Properties

		public int InstanceCount
		{
			get { return this.mInstanceCount; }
			set { this.mInstanceCount = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Same wording rule as the device count, under the interfaces label.
		/// </summary>
		public string ToDisplayText()
		{
			string instanceCountText;

			switch (this.InstanceCount)
			{
				case 0:
					instanceCountText = "No";

					break;

				case 1:
					instanceCountText = "One";

					break;

				default:
					instanceCountText = this.InstanceCount.ToString() + " different";

					break;
			}

			return Translator.Translate("Found DALI interfaces") + ": " + Translator.Translate(instanceCountText);
		}

		#endregion
	}
}
