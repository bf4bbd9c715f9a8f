/*
 * An abstract layer over RdmModelElementBase that adds no members and defaults hiddenElement to
 * false.
 */
using System;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
	public abstract class RdmModelElementPriorityBase : RdmModelElementBase
	{
		protected RdmModelElementPriorityBase(DateTime lastChange, IRdmRunTimeModel rdmRunTimeModel, bool hiddenElement = false)
			: base(lastChange, rdmRunTimeModel, hiddenElement)
		{
		}
	}
}
