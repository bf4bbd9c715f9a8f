/*
 * Abstract base for run-time model elements: the owning model and the hidden flag are set once in
 * the constructor, LastChange stays settable, and every subclass must implement Dispose.
 */
using System;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
	public abstract class RdmModelElementBase : IDisposable
	{
		private readonly bool _hiddenElement;

		private readonly IRdmRunTimeModel _rdmRunTimeModel;

		protected RdmModelElementBase(DateTime lastChange, IRdmRunTimeModel rdmRunTimeModel, bool hiddenElement)
		{
			_rdmRunTimeModel = rdmRunTimeModel;
			_hiddenElement = hiddenElement;
			LastChange = lastChange;
		}

		public IRdmRunTimeModel RdmRunTimeModel => _rdmRunTimeModel;

		/// <summary>
		/// Read through RdmRunTimeModel on each access, so a null model makes this getter throw.
		/// </summary>
		public RdmModelManager RdmModelManager => RdmRunTimeModel.ModelManager;

		public bool IsHiddenElement => _hiddenElement;

		public DateTime LastChange { get; set; }

		public abstract void Dispose();
	}
}
