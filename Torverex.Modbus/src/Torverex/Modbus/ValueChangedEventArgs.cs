namespace Torverex.Modbus
{
	using System;
	using System.Diagnostics;

	/// <summary>
	/// Carries both values of a changed property, so handlers can undo state tied to the old value.
	/// </summary>
	internal sealed class ValueChangedEventArgs<T> : EventArgs
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] 
		private readonly T oldValue;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] 
		private readonly T newValue;

		public ValueChangedEventArgs(T oldValue, T newValue)
		{
			this.oldValue = oldValue;
			this.newValue = newValue;
		}

		public T OldValue => oldValue;

		public T NewValue => newValue;
	}
}
